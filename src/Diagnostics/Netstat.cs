/*
 * Runs netstat with -an through Shell and returns the captured connection listing.
 */
namespace CA.Core.Diagnostics
{
    using Telvonex.Core.Logging;
    using OS;

    public static class Netstat
    {
        public static string CreateNetstatReport()
        {
            Log.Info("Creating Netstat report");

            return Shell.GetExecutableOutput("netstat.exe", "-an");
        }
    }
}
