/*
 * Wraps a resolved log4net configuration and applies size, threshold and history overrides to the
 * single appender named by AppenderName. DebugLogStartup applies these overrides before calling
 * Activate, and only when IsUsingCustomFile reports the built-in template.
 */
using Telvonex.Core.Contracts;
using Telvonex.Log4NetLogger;
using CA.Core.ApplicationSettings;

namespace CA.Core.Logging
{
    /// <summary>
    /// Responsible for configuring the debug log file in CA.
    /// </summary>
    internal class DebugLogConfiguration : IDebugLogConfiguration
    {
        /// <summary>
        /// Every override targets only this appender; other appenders in the configuration keep
        /// their own settings.
        /// </summary>
        private const string AppenderName = "DetailedFileAppender";

        private readonly Log4NetConfiguration log4NetConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugLogConfiguration"/> class.
        /// </summary>
        /// <param name="log4NetConfiguration">The configuration for Log4Net.</param>
        public DebugLogConfiguration(Log4NetConfiguration log4NetConfiguration)
        {
            this.log4NetConfiguration = log4NetConfiguration;
        }

        /// <summary>
        /// Values are strings, such as "24MB", "INFO" or "10" as passed by DebugLogStartup.
        /// </summary>
        public void UpdateMaximumFileSize(string newMaximumFileSize)
        {
            log4NetConfiguration.OverrideMaximumFileSizeForAppender(AppenderName, newMaximumFileSize);
        }

        public void UpdateThreshold(string newThreshold)
        {
            log4NetConfiguration.OverrideThresholdForAppender(AppenderName, newThreshold);
        }

        public void UpdateMaximumHistoryFileAmount(string newMaximumHistoryFileAmount)
        {
            log4NetConfiguration.OverrideMaximumHistoryFileAmountForAppender(AppenderName, newMaximumHistoryFileAmount);
        }

        public void Activate()
        {
            log4NetConfiguration.Activate();
        }

        /// <summary>
        /// Files supplied from the master system, by URL or beside the executable, count as custom;
        /// the built-in template does not. Any other source, including None and the plain built-in
        /// resource file, fails through Asserter.FailException.
        /// </summary>
        public bool IsUsingCustomFile()
        {
            switch (log4NetConfiguration.SourceType)
            {
                case Log4NetConfigurationSourceType.UrlCustomFileFromMasterSystem:
                case Log4NetConfigurationSourceType.AppExeDirectoryConfigFileFromMasterSystem:
                    return true;
                case Log4NetConfigurationSourceType.BuiltInResourceTemplateFile:
                    return false;
                case Log4NetConfigurationSourceType.None:
                case Log4NetConfigurationSourceType.BuiltInResourceFile:
                default:
                    throw Asserter.FailException("Unsupported configuration source " + log4NetConfiguration.SourceType);
            }
        }
    }
}
