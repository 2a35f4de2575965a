/*
 * Reports the runtime by returning the framework description that RuntimeInformation gives for the
 * current process.
 */
using System.Runtime.InteropServices;

namespace CA.Core.SystemReport.Private
{
    internal class DotNetVersion : IDotNetVersion
    {
        /// <inheritdoc />
        public string GetInstalledVersion()
        {
            return RuntimeInformation.FrameworkDescription;
        }
    }
}
