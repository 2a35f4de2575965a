using System.Collections.Generic;
using CA.Core.LogTranslation.Private;
using WindowsClientApi.Common.AlarmHandling;
using WindowsClientApi.Common.DetailedLogHandling;
using WindowsClientApi.Services.Common;
using WindowsClientApi.Services.RuleHandling.Triggers;

namespace CA.Core.LogTranslation
{
    /// <summary>
    /// The groups of entries that no log type, key or resource string of this library names. Each
    /// adds nothing but the input change alarm, so a type of these groups is shown with the
    /// "unknown" text and is not found by a search; the maps are built here so that entries can be
    /// added to them.
    /// </summary>
    public partial class LogTranslator
    {
        private static IReadOnlyDictionary<AlarmType, LogValue> AddAlarmTypeDescriptions(
            IEnumerable<ILogKeyTranslator> logKeyTranslators) {
            // The same alarm texts as the alarm translator's.
            return AlarmTranslator.InitializeDescriptions(logKeyTranslators);
        }

        private static IReadOnlyDictionary<JobType, LogValue> AddJobTypes() {
            return new Dictionary<JobType, LogValue>();
        }

        private static void AddUserDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddMailDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddAcapDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddAssignIpDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddFirmwareDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddReplaceDeviceDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddSetPasswordDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddExternalDataDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        private static void AddActionDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
        }

        /// <summary>
        /// General entries would show a nested system event or alarm type through
        /// GetSystemEventTriggerTranslation and GetAlarmTypeTranslation.
        /// </summary>
        private static void AddGeneralDescriptions(IDictionary<DetailedLogType, LogValue> descriptions,
            IReadOnlyDictionary<SystemEventTrigger, LogValue> systemEventDescriptions,
            IReadOnlyDictionary<AlarmType, LogValue> alarmTypeDescriptions) {
        }
    }
}
