using System.ComponentModel;

namespace CA.Core.FileSystem.Private
{
    static class NativeError
    {
        /// <summary>
        /// The system's text for a Win32 error code.
        /// </summary>
        public static string GetMessageForCode(int code)
        {
            return new Win32Exception(code).Message;
        }
    }
}
