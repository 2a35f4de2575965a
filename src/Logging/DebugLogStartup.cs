/*
 * Sets up the debug log once per process: it resolves the log4net template into the given logs
 * path, applies default limits unless a custom file is in use, then activates it.
 */
using Telvonex.Core.Contracts;
using CA.Core.ApplicationSettings;
using CA.Core.Diagnostics;

namespace CA.Core.Logging
{
    /// <summary>
    /// Handles startup of the debug log for the CA process.
    /// </summary>
    public class DebugLogStartup : IDebugLogStartup
    {
        /// <summary>
        /// Static, so it is shared by every instance; the DebugLogConfiguration property stays null
        /// until ActivateLogging has run.
        /// </summary>
        private static IDebugLogConfiguration debugLogConfiguration;

        public IDebugLogConfiguration DebugLogConfiguration => debugLogConfiguration;

        public static void ActivateLogging(string logsPath)
        {
            Asserter.Requires(debugLogConfiguration == null, "This method can only be called once.");

            LoggingConfigurator.SetupExceptionDecoratorFunc();
            var locations = ApplicationSettings.SettingsService.Get<ILocations>();

            debugLogConfiguration = new DebugLogConfiguration(
                Telvonex.Log4NetLogger.Log4NetConfigurationTemplate.GetConfigurationTemplate("log4net.config", locations.Log4NetConfigPath)
                                                              .Resolve(logsPath));

            // A custom file keeps its own values; only the built-in template gets these defaults.
            if (!debugLogConfiguration.IsUsingCustomFile())
            {
                debugLogConfiguration.UpdateMaximumFileSize("24MB");
                debugLogConfiguration.UpdateThreshold("INFO");
                debugLogConfiguration.UpdateMaximumHistoryFileAmount("10");
            }

            debugLogConfiguration.Activate();
        }
    }
}
