/*
 * Static facade that forwards events, exceptions, page views and queued records to one shared
 * ITelemetryInstance held in a static field. The dependency-injection constructor installs that
 * instance, initializes configuration settings and then replays records queued by
 * AddPreInitializedMessage. Until then, every send call finds a null instance and sends nothing.
 * Event and Exception add the current log context and user info to the caller's properties,
 * convert them to a string dictionary, and only log non-fatal failures. PageView builds a readable
 * event name from UI element parts and routes it through Event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CA.Core.FeatureToggling;
using CA.Core.Telemetering.Extensions;
using CA.Core.Telemetering.Models;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Logging.Loggers;
using Telvonex.Telemetry;

namespace CA.Core.Telemetering
{
    [SingleInstance]
    public class Telemetry : IDisposable
    {
        public const int TelemetrySleepValueBeforeShutdown = 5000;
        public const int MaxPropertyValueStringLength = 8192;

        /// <summary>
        /// Shared by all static methods. It is null before construction and after Dispose, and then
        /// the null-conditional calls send nothing.
        /// </summary>
        private static ITelemetryInstance telemetryInstance;
        private static readonly Regex CamelCaseRegex = new Regex("([a-z])([A-Z])");
        /// <summary>
        /// Records queued before the instance exists. AddPreInitializedMessage refuses new records
        /// once telemetryInstance is set.
        /// </summary>
        private static readonly IList<TelemetryRecord> PreInitializedMessages = new List<TelemetryRecord>();
        
        public Telemetry(
            ITelemetryInstance telemetryInstance,
            ITelemetryConfigurationService telemetryConfigurationService)
        {
            Telemetry.telemetryInstance = telemetryInstance;
            // Runs before the replay below, so queued records are only sent after the settings
            // service has been initialized.
            telemetryConfigurationService.InitializeSettings();
            foreach (var telemetryRecord in PreInitializedMessages)
                SendRecord(telemetryRecord);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public static void Event(TelemetryCategory category, string eventName, TelemetryProperties properties = null, bool flush = false, bool limitBypass = false)
        {
            EventDynamicCategory(category.ToString(), eventName, properties, flush, limitBypass);
        }
        
        public static void EventDynamicCategory(string category, string eventName, TelemetryProperties properties = null, bool flush = false, bool limitBypass = false)
        {
            // A null properties argument becomes an empty set, so the enrichment chain below
            // always has something to extend.
            properties = properties ?? new TelemetryProperties();

            Log.Trace($"Sending telemetry event");
            try
            {
                // The caller's properties are wrapped, extended with LogContext (an empty string
                // when no log context is active) and user info, then flattened to strings.
                // limitBypass is passed through unchanged.
                telemetryInstance?.Event(category, eventName, properties
                    .AsTuple()
                    .With(TelemetryProperty.LogContext, StackedLogContext.CurrentText ?? string.Empty)
                    .WithUserInfo()
                    .ToStringDictionary(), limitBypass);
                Log.Trace($"Finished sending telemetry event");

                if (flush)
                    Flush();
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                // Non-fatal failures from sending or flushing are only logged here. Exceptions
                // that IsNotFatal rejects propagate to the caller.
                Log.Warn("Failed to send telemetry event: " + e);
            }
        }

        public static void EventDynamicKey(TelemetryCategory category, string eventName,
            IDictionary<string, string> properties = null, bool flush = false, bool limitBypass = false, bool feedbackBypass = false)
        {
            if (properties == null)
                properties = new Dictionary<string, string>();

            // Unlike EventDynamicCategory, this passes the dictionary unchanged, without log
            // context or user info, and forwards feedbackBypass. It has no try/catch, so
            // exceptions from the instance reach the caller.
            telemetryInstance?.Event(category.ToString(), eventName, properties, limitBypass, feedbackBypass);

            if (flush)
                telemetryInstance?.Flush();
        }

        public static void Flush()
        {
            Log.Debug("Flushing telemetry");
            telemetryInstance?.Flush();
            Log.Debug("Finished flushing telemetry");
        }

        public static void PageView(string name, string source, string type, string action, string value = null)
        {
            // If any required part is blank, the page view is dropped: nothing is logged or sent.
            // Only value may be null.
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(source) ||
                string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(action))
                return;

            var properties = new TelemetryProperties
            {
                {TelemetryProperty.UIElementAction, action},
                {TelemetryProperty.UIElementName, name},
                {TelemetryProperty.UIElementType, type},
                {TelemetryProperty.UIElementSource, source},
                {TelemetryProperty.UIElementValue, value ?? ""}
            };
            
            // With action "Click", name "SaveButton", type "Button" and source "Main", this gives
            // "Click SaveButton Button Main", and the three steps below turn it into "Click save
            // button button main". The order matters: lower-casing before the camel-case split
            // would leave no boundaries to split.
            var eventName = $"{action} {name} {type} {source}";
            eventName = RemoveUnderscoreNames(eventName);
            eventName = SplitCamelCase(eventName);
            eventName = Capitalize(eventName).Trim();

            // Only a non-null value is appended to the log line, for example "Click save button
            // button main: on". The telemetry properties always carry a value, which is "" when
            // value is null.
            var messageAddition = value != null ? ": " + value : "";
            Log.Info($"{eventName}{messageAddition}");
            Event(TelemetryCategory.UserInteraction, eventName, properties);
        }
        
        public static void Exception(TelemetryCategory category, Exception exception, TelemetryProperties properties = null, bool flush = false, bool limitBypass = false)
        {
            properties = properties ?? new TelemetryProperties();

            // Delegates with isFatal set to false. The private overload does the enrichment and
            // error handling.
            Exception(category, exception, properties, flush, limitBypass, false);
        }

        private static void Exception(TelemetryCategory category, Exception exception, TelemetryProperties properties, bool flush, bool limitBypass, bool isFatal)
        {
            Log.Trace($"Sending telemetry exception");
            try
            {
                // Same enrichment as EventDynamicCategory, plus the isFatal flag passed to the
                // instance.
                telemetryInstance?.Exception(category.ToString(), exception, isFatal, properties
                    .AsTuple()
                    .With(TelemetryProperty.LogContext, StackedLogContext.CurrentText ?? string.Empty)
                    .WithUserInfo()
                    .ToStringDictionary(), limitBypass);
                Log.Trace($"Finished sending telemetry exception");

                if (flush)
                    Flush();
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Warn("Failed to send telemetry exception: " + e);
            }
        }
        
        public static void FatalException(TelemetryCategory category, Exception exception, TelemetryProperties properties = null, bool limitBypass = false)
        {
            // Always flushes and marks the exception as fatal, so the report is pushed out
            // immediately instead of waiting for a later flush.
            Exception(category, exception, properties ?? new TelemetryProperties(), true, limitBypass, true);
        }

        public static void SendRecords(IEnumerable<TelemetryRecord> records, bool limitBypass = false, string sessionParseId = null)
        {
            // Records are sent one at a time in enumeration order. They all share the same
            // limitBypass and session id.
            foreach (var record in records)
                SendRecord(record, limitBypass, sessionParseId);
        }

        public static void SendRecord(TelemetryRecord record, bool limitBypass = false, string sessionParseId = null)
        {
            var properties = record.Properties;
            // The session id is written into the record's own property set and overwrites any
            // existing SessionParseId, so the record object itself is changed.
            if (!string.IsNullOrEmpty(sessionParseId))
                properties[TelemetryProperty.SessionParseId] = sessionParseId;
            
            // Sent without flushing.
            Event(record.Category, record.Label, properties, false, limitBypass);
        }

        public static void AddPreInitializedMessage(TelemetryRecord telemetryRecord)
        {
            // Replay happens only in the constructor, so after initialization records must be sent
            // directly instead of queued.
            if (telemetryInstance != null)
                throw new InvalidOperationException("Message can't be added after Telemetry been Initialized");

            PreInitializedMessages.Add(telemetryRecord);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposed)
                return;

            // Clearing the static instance turns every later static send call into a no-op for all
            // callers, not just this object.
            if (isDisposing)
                telemetryInstance = null;

            isDisposed = true;
        }

        private static string SplitCamelCase(string word)
        {
            // Inserts a space only where a lowercase letter is followed by an uppercase one.
            // "SaveButton" becomes "Save Button", while "HTMLView" stays unchanged.
            return CamelCaseRegex.Replace(word, "$1 $2");
        }
        
        private static string Capitalize(string word)
        {
            // An empty input returns "" instead of failing on First().
            if (word.Length <= 0)
                return "";

            // Upper-cases the first character and lower-cases the rest, so "Click Save Button"
            // becomes "Click save button".
            return char.ToUpperInvariant(word.First()) + word[1..].ToLowerInvariant();
        }
        
        private static string RemoveUnderscoreNames(string word)
        {
            // Removes a lone underscore word together with its surrounding spaces. "Click _ Button
            // Main" becomes "ClickButton Main", and the later camel-case split turns that into
            // "Click Button Main".
            return word.Replace(" _ ", "", StringComparison.InvariantCultureIgnoreCase);
        }
        
        #region Disposable members

        /// <summary>
        /// Makes repeated Dispose calls return early.
        /// </summary>
        private bool isDisposed;

        #endregion
    }
}
