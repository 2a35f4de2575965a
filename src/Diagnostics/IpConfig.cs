/*
 * Runs ipconfig with /all through Shell and returns the captured output text.
 */
namespace CA.Core.Diagnostics
{
    using Telvonex.Core.Logging;
    using OS;

    public static class IpConfig
    {
        public static string CreateIpConfigReport()
        {
            Log.Info("Creating IpConfig report");

            return Shell.GetExecutableOutput("ipconfig.exe", "/all");
        }
    }
}
