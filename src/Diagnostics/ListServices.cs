/*
 * Lists Windows services in every state by running sc.exe through Shell and returning its output
 * text.
 */
namespace CA.Core.Diagnostics
{
    using System.ComponentModel;
    using Telvonex.Core.Logging;
    using OS;

    public static class ListServices
    {
        public static string AllServices()
        {
            Log.Info("Listing services");

            string result = string.Empty;
            try
            {
                result = Shell.GetExecutableOutput("sc.exe", "query state= all");
            }
            catch (Win32Exception ex)
            {
                // If sc.exe cannot be started, the error is logged and the empty string set above
                // is returned instead.
                Log.Error($"Could not list services. {ex}");
            }

            return result;
        }
    }
}
