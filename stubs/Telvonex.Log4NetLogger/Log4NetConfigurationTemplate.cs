// Stand-in for the outside Telvonex.Log4NetLogger.Log4NetConfigurationTemplate: finds the log4net
// configuration (a custom file at the given path, else the named file in the program's folder, else the
// built-in template) and resolves its ${LogsPath} placeholder into a Log4NetConfiguration.
using System;
using System.IO;

namespace Telvonex.Log4NetLogger
{
    public sealed class Log4NetConfigurationTemplate
    {
        /// <summary>The placeholder a configuration writes for the folder of the log files.</summary>
        public const string LogsPathPlaceholder = "${LogsPath}";

        // The built-in template: one rolling debug log file, "Debug.log", in the logs folder.
        private const string BuiltInTemplate =
@"<log4net>
  <appender name=""DetailedFileAppender"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""${LogsPath}/Debug.log"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size"" />
    <maximumFileSize value=""10MB"" />
    <maxSizeRollBackups value=""5"" />
    <staticLogFileName value=""true"" />
    <threshold value=""DEBUG"" />
    <layout type=""log4net.Layout.PatternLayout"">
      <conversionPattern value=""%date{yyyy-MM-dd HH:mm:ss.fff} %-5level [%thread] %message%newline"" />
    </layout>
  </appender>
  <root>
    <level value=""ALL"" />
    <appender-ref ref=""DetailedFileAppender"" />
  </root>
</log4net>";

        private readonly string text;
        private readonly Log4NetConfigurationSourceType sourceType;

        private Log4NetConfigurationTemplate(string text, Log4NetConfigurationSourceType sourceType)
        {
            this.text = text;
            this.sourceType = sourceType;
        }

        /// <param name="fileName">Name of the configuration file in the program's folder (and of the built-in template).</param>
        /// <param name="customFilePath">Path of a custom configuration file handed out by the master system.</param>
        public static Log4NetConfigurationTemplate GetConfigurationTemplate(string fileName, string customFilePath)
        {
            if (!string.IsNullOrEmpty(customFilePath) && File.Exists(customFilePath))
            {
                return new Log4NetConfigurationTemplate(File.ReadAllText(customFilePath), Log4NetConfigurationSourceType.UrlCustomFileFromMasterSystem);
            }

            var exeDirectoryFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (File.Exists(exeDirectoryFile))
            {
                return new Log4NetConfigurationTemplate(File.ReadAllText(exeDirectoryFile), Log4NetConfigurationSourceType.AppExeDirectoryConfigFileFromMasterSystem);
            }

            return new Log4NetConfigurationTemplate(BuiltInTemplate, Log4NetConfigurationSourceType.BuiltInResourceTemplateFile);
        }

        /// <summary>Puts the logs folder in place of the placeholder.</summary>
        public Log4NetConfiguration Resolve(string logsPath)
        {
            var escapedPath = System.Security.SecurityElement.Escape(logsPath.TrimEnd('\\', '/'));
            return new Log4NetConfiguration(text.Replace(LogsPathPlaceholder, escapedPath), sourceType);
        }
    }
}
