/*
 * Turns an alarm type, plus a caller-supplied title or message and a map of log keys to values,
 * into a display category and a description. Descriptions come first from a table built once in
 * the constructor from the supplied key translators. Only types missing from that table fall back
 * to a switch. Categories are always chosen by a switch. The two static helpers test whether a
 * search filter occurs in a localized title.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Telvonex.Core.DependencyInjection;
using CA.Core.LogTranslation.Private;
using JetBrains.Annotations;
using WindowsClientApi.Common.AlarmHandling;
using Telvonex.Core.Logging;
using WindowsClientApi.Common.LogHandling.Dtos;
using CA.Core.Properties;
using FormattableString = System.FormattableString;

namespace CA.Core.LogTranslation
{
    [SingleInstance]
    public partial class AlarmTranslator : IAlarmTranslator
    {
        /// <summary>
        /// Placeholder used when the title is null, or when a key is missing or its value is null.
        /// </summary>
        private const string DefaultValue = "-";

        private readonly IReadOnlyDictionary<AlarmType,LogValue> descriptions;

        public AlarmTranslator([NotNull] IEnumerable<ILogKeyTranslator> logKeyTranslator)
        {
            // Built once here and only read afterwards, by ToDescription on every call.
            descriptions = InitializeDescriptions(logKeyTranslator);
        }

        public string ToCategory(AlarmType alarmType, string title, IDictionary<LogKey, string> keys)
        {
            // Never returns null, so formatting always gets text; e.g. keys without
            // MotionDeviceName yield the motion title formatted with "-".
            string GetKeyValue(LogKey key)
            {
                if (!keys.TryGetValue(key, out string value))
                {
                    return DefaultValue;
                }

                return value ?? DefaultValue;
            }

            switch (alarmType)
            {
                case AlarmType.AlarmActionFired:
                case AlarmType.AlarmActionCleared:
                    // Action alarms show the caller's own title unchanged.
                    return title ?? DefaultValue;

                case AlarmType.MotionDetected:
                    return Resources.MotionDetection_Title.FormatUI(GetKeyValue(LogKey.MotionDeviceName));
                case AlarmType.InputChanged:
                case AlarmType.UserInitiatedDeviceStateChange:
                case AlarmType.StorageProblems:
                case AlarmType.ScheduledDeviceStateChange:
                // The listed types and any other value all get the generic system alarm title.
                default:
                    return Resources.Alarm_SystemAlarm_Title;
            }
        }

        public string ToDescription(AlarmType alarmType, string message, IDictionary<LogKey, string> keys)
        {
            // A table entry takes precedence, so action alarms reach the message fallback only
            // when the table has no entry for them.
            if (descriptions.TryGetValue(alarmType, out var logValue))
            {
                return logValue.ToDescription(keys);
            }
            switch (alarmType)
            {
                case AlarmType.AlarmActionFired:
                case AlarmType.AlarmActionCleared:
                    return message;

                default:
                    // Types found in neither place are logged and shown as the generic unknown
                    // text.
                    Log.Error($"Unknown alarm type: {alarmType}");
                    return Resources.Unknown;
            }
        }

        public static bool IsMotionDetection([NotNull] string filter)
        {
            // Case-insensitive substring test against the unformatted resource text; an empty
            // filter matches, since IndexOf of an empty string returns 0.
            return Resources.MotionDetection_Title.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public static bool IsSystemAlarm([NotNull] string filter)
        {
            return Resources.Alarm_SystemAlarm_Title.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
