/*
 * Returns the file version text from a file's version resource through FileVersionInfo.
 */
namespace CA.Core.IO.Private
{
    using System.Diagnostics;

    internal class FileVersionUtilities : IFileVersionUtilities
    {
        public string GetFileVersionString(string fileName)
        {
            return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
        }
    }
}
