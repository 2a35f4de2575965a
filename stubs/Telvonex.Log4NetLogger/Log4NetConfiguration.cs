// Stand-in for the outside Telvonex.Log4NetLogger.Log4NetConfiguration: a log4net XML configuration
// whose appender settings can be overridden before Activate hands it to log4net and routes the lines
// of Telvonex.Core.Logging.Log to it.
using System;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Core;
using Telvonex.Core.Logging;

namespace Telvonex.Log4NetLogger
{
    public sealed class Log4NetConfiguration
    {
        private readonly XmlDocument document = new XmlDocument();

        public Log4NetConfiguration(string xml, Log4NetConfigurationSourceType sourceType)
        {
            document.LoadXml(xml);
            SourceType = sourceType;
        }

        public Log4NetConfigurationSourceType SourceType { get; }

        /// <summary>E.g. "24MB".</summary>
        public void OverrideMaximumFileSizeForAppender(string appenderName, string value) => Override(appenderName, "maximumFileSize", value);

        /// <summary>A level name, e.g. "INFO".</summary>
        public void OverrideThresholdForAppender(string appenderName, string value) => Override(appenderName, "threshold", value);

        /// <summary>The number of rolled-over files kept.</summary>
        public void OverrideMaximumHistoryFileAmountForAppender(string appenderName, string value) => Override(appenderName, "maxSizeRollBackups", value);

        /// <summary>Configures log4net with this configuration; from then on Log writes to its appenders too.</summary>
        public void Activate()
        {
            var assembly = typeof(Log4NetConfiguration).Assembly;
            XmlConfigurator.Configure(LogManager.GetRepository(assembly), document.DocumentElement);
            var logger = LogManager.GetLogger(assembly, "Telvonex").Logger;
            Log.Appender = (level, message) => logger.Log(typeof(Log), ToLevel(level), message, null);
        }

        private void Override(string appenderName, string parameterName, string value)
        {
            var appender = document.SelectSingleNode($"//appender[@name='{appenderName}']") as XmlElement
                ?? throw new InvalidOperationException($"The log4net configuration has no appender named '{appenderName}'.");
            if (appender.SelectSingleNode(parameterName) is not XmlElement parameter)
            {
                parameter = document.CreateElement(parameterName);
                appender.AppendChild(parameter);
            }

            parameter.SetAttribute("value", value);
        }

        private static Level ToLevel(string level)
        {
            switch (level)
            {
                case "TRACE": return Level.Trace;
                case "DEBUG": return Level.Debug;
                case "INFO": return Level.Info;
                case "WARN": return Level.Warn;
                case "ERROR": return Level.Error;
                default: return Level.Fatal;
            }
        }
    }
}
