/*
 * Turns stored log records (a DetailedLogType plus a dictionary from LogKey to raw string values)
 * into localized display text. It also answers the reverse question: which types, triggers,
 * alarms, jobs or categories have text that contains a search string. The constructor builds five
 * lookup tables once. The alarm, system-event and job-type tables come first; the main
 * DetailedLogType table is built last, and its job and general entries are handed those earlier
 * tables, so a numeric key value can be rendered through another table's LogValue. Nothing writes
 * to the tables after construction. Misses and unparsable numbers are logged and become a
 * localized Unknown text, while ToCategory throws instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using CA.Core.LogTranslation.Private;
using CA.Core.Properties;
using WindowsClientApi.Common;
using WindowsClientApi.Common.AlarmHandling;
using WindowsClientApi.Common.DetailedLogHandling;
using WindowsClientApi.Common.LogHandling.Dtos;
using WindowsClientApi.Services.Common;
using WindowsClientApi.Services.RuleHandling.Triggers;

namespace CA.Core.LogTranslation
{
    [SingleInstance]
    public partial class LogTranslator : ILogTranslator
    {
        /// <summary>
        /// Fallback text for a key that is absent or holds null, and the display text of
        /// LogCategoryType.Undefined. GetDiskAccessDeniedTranslation treats this exact value as "no
        /// directory", so a stored value of "-" renders the same as a missing one.
        /// </summary>
        private const string DefaultValue = "-";

        /// <summary>
        /// Text for each AlarmType, built from the injected key translators.
        /// GetAlarmTypeTranslation reads it to render a numeric alarm key value, and FindAlarmTypes
        /// searches it.
        /// </summary>
        private readonly IReadOnlyDictionary<AlarmType, LogValue> alarmTypeDescriptions;
        /// <summary>
        /// Text for each SystemEventTrigger. Most entries are fixed resources, but the
        /// RecordingServerDiskAccessDenied entry is computed by GetDiskAccessDeniedTranslation from
        /// the keys and an on/off flag.
        /// </summary>
        private readonly IReadOnlyDictionary<SystemEventTrigger, LogValue> systemEventDescriptions;
        /// <summary>
        /// Main table read by ToDescription and FindDetailedLogTypes. AddDescriptions fills it
        /// through Dictionary.Add, which throws on a repeated key, so a DetailedLogType can be
        /// registered at most once or construction fails.
        /// </summary>
        private readonly IReadOnlyDictionary<DetailedLogType, LogValue> descriptions;
        /// <summary>
        /// Plain strings rather than LogValue templates, so FindCategory and ToCategory use the
        /// text directly with no placeholders to fill or strip.
        /// </summary>
        private readonly IReadOnlyDictionary<LogCategoryType, string> categories;
        /// <summary>
        /// Text for each JobType. It is captured by the job-description lambdas, so a stored job
        /// key is rendered through this table at the moment a description is built.
        /// </summary>
        private readonly IReadOnlyDictionary<JobType, LogValue> jobTypes;

        /// <summary>
        /// Order matters. AddDescriptions reads the system-event, alarm and job tables, so those
        /// fields must be assigned before it is called; called earlier, it would receive null
        /// fields and its lambdas would capture null. The categories table is independent and could
        /// go anywhere. logKeyTranslators is used only for the alarm table.
        /// </summary>
        public LogTranslator(
            [JetBrains.Annotations.NotNull] IEnumerable<ILogKeyTranslator> logKeyTranslators) {
            this.alarmTypeDescriptions = AddAlarmTypeDescriptions(logKeyTranslators);
            this.systemEventDescriptions = AddSystemEventDescriptions();
            this.categories = AddCategories();
            this.jobTypes = AddJobTypes();
            this.descriptions = AddDescriptions(this.systemEventDescriptions, this.alarmTypeDescriptions,
                this.jobTypes);
        }

        /// <summary>
        /// The type picks the template and LogValue builds the text from the keys dictionary. An
        /// unregistered type is logged at error level and yields the localized Unknown text without
        /// touching keys, so callers always get a string back rather than an exception from the
        /// lookup itself.
        /// </summary>
        public string ToDescription(IDictionary<LogKey, string> keys, DetailedLogType detailedLogType) {
            if (!this.descriptions.TryGetValue(detailedLogType, out LogValue logValue)) {
                Log.Error("Unknown log type: {0}", detailedLogType);
                return Core.Properties.Resources.Unknown;
            }

            return logValue.ToDescription(keys);
        }

        /// <summary>
        /// Returns each alarm type whose translation contains f, ignoring case under the current
        /// culture, after ContainsFilter blanks the {n} placeholders. An empty f matches every
        /// entry with non-blank text, while a null f makes IndexOf throw. A new list is built on
        /// every call.
        /// </summary>
        public IReadOnlyCollection<AlarmType> FindAlarmTypes(string f) {
            return this.alarmTypeDescriptions
                .Where(p => ContainsFilter(p.Value, f))
                .Select(p => p.Key)
                .ToList();
        }

        /// <summary>
        /// Same matching rule as FindAlarmTypes, over the system-event table. An entry with a blank
        /// Translation, such as one built only from a function, is skipped by ContainsFilter rather
        /// than compared.
        /// </summary>
        public IReadOnlyCollection<SystemEventTrigger> FindSystemEventTriggers(string f) {
            return this.systemEventDescriptions
                .Where(p => ContainsFilter(p.Value, f))
                .Select(p => p.Key)
                .ToList();
        }

        /// <summary>
        /// Searches the main table only. Job or alarm names that are substituted into a description
        /// at display time are not part of the template text, so a filter naming a job type does
        /// not match the job lifecycle entries through that name.
        /// </summary>
        public IReadOnlyCollection<DetailedLogType> FindDetailedLogTypes(string f) {
            return this.descriptions
                .Where(p => ContainsFilter(p.Value, f))
                .Select(p => p.Key)
                .ToList();
        }

        /// <summary>
        /// Unlike the other Find methods, matches against the category string itself, with no
        /// placeholder removal or blank check. A filter of "-" therefore returns Undefined, whose
        /// text is DefaultValue, and an empty filter returns all three categories.
        /// </summary>
        public IReadOnlyCollection<LogCategoryType> FindCategory(string f) {
            return this.categories
                .Where(p => p.Value.IndexOf(f, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .Select(p => p.Key)
                .ToList();
        }

        /// <summary>
        /// Same matching rule as FindAlarmTypes, over the job-type table. The keys are the JobType
        /// values themselves, not the DetailedLogType job entries that display them.
        /// </summary>
        public IReadOnlyCollection<JobType> FindJobTypes(string f) {
            return this.jobTypes
                .Where(p => ContainsFilter(p.Value, f))
                .Select(p => p.Key)
                .ToList();
        }

        /// <summary>
        /// Checks whether filter occurs anywhere in the localized alarm log-group label, ignoring
        /// case; any substring of the label matches, and so does an empty string. It needs no
        /// instance table, hence static; the three methods below apply the same test to other
        /// labels.
        /// </summary>
        public static bool IsAlarmMatch(string filter) {
            return Resources.AlarmLogModel_LogGroupType.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same substring test against the localized audit log-group label.
        /// </summary>
        public static bool IsAuditMatch(string filter) {
            return Resources.AuditLogModel_LogGroupType.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same substring test against the localized event log-group label.
        /// </summary>
        public static bool IsEventMatch(string filter) {
            return Resources.EventLogModel_LogGroupType.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Tests the filter against the same resource text that GetRecordingIsRedactedTranslation
        /// returns for a true value, so a search typed against that displayed text can be
        /// recognized.
        /// </summary>
        public static bool IsVideoRedacted(string filter) {
            return Resources.LogTranslator_Recording_is_redacted.IndexOf(filter,
                       StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Unlike ToDescription, an unmapped category is a caller error here and throws
        /// ArgumentOutOfRangeException instead of falling back to an Unknown text. Only Undefined,
        /// Info and Error are mapped.
        /// </summary>
        public string ToCategory(LogCategoryType category) {
            if (!this.categories.TryGetValue(category, out string translation)) {
                throw new ArgumentOutOfRangeException(nameof(category));
            }
            return translation;
        }

        /// <summary>
        /// Turns a raw job key value into job text. The value is parsed as an invariant-culture
        /// integer, where NumberStyles.Integer allows surrounding whitespace and a leading sign; it
        /// is cast to JobType and its LogValue is rendered with the same keys, so the job text may
        /// use other keys of the record. Trace: "2" becomes (JobType)2 and its entry's text. "abc",
        /// an empty string, null or a value beyond int range fail to parse; an int with no table
        /// entry misses. Both cases log a warning and return Unknown.
        /// </summary>
        private static string GetJobTypeTranslation(IReadOnlyDictionary<JobType, LogValue> jobTypes,
            IDictionary<LogKey, string> keys, string keyValue) {
            if (!int.TryParse(keyValue, NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int parsed)) {
                Log.Warn($"Unable to parse keyValue {keyValue} to {nameof(JobType)}");
                return Core.Properties.Resources.Unknown;
            }

            // Casting an int to an enum always succeeds, even for undefined members, so the
            // dictionary lookup below is the only validity check.
            JobType jobType = (JobType)parsed;
            if (jobTypes.TryGetValue(jobType, out LogValue translated)) {
                return translated.ToDescription(keys);
            }

            Log.Warn($"Translation not available for {nameof(JobType)}: {jobType}");
            return Core.Properties.Resources.Unknown;
        }

        /// <summary>
        /// Same parse, cast and look up as GetJobTypeTranslation, with two differences. isTriggerOn
        /// is passed to LogValue.ToDescription so an entry can read the on/off state. The fallback
        /// for both failure paths is the system-event-specific Unknown text rather than the general
        /// one.
        /// </summary>
        private static string GetSystemEventTriggerTranslation(
            IReadOnlyDictionary<SystemEventTrigger, LogValue> systemEventDescriptions, IDictionary<LogKey, string> keys,
            string keyValue, bool isTriggerOn) {
            if (!int.TryParse(keyValue, NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int parsed)) {
                Log.Warn($"Unable to parse keyValue {keyValue} to {nameof(SystemEventTrigger)}");
                return Core.Properties.Resources.Log_SystemEvent_Unknown;
            }

            SystemEventTrigger sysEvent = (SystemEventTrigger)parsed;
            if (systemEventDescriptions.TryGetValue(sysEvent, out LogValue translated)) {
                return translated.ToDescription(keys, isTriggerOn);
            }

            Log.Warn($"Translation not available for {nameof(SystemEventTrigger)}: {sysEvent}");
            return Core.Properties.Resources.Log_SystemEvent_Unknown;
        }

        /// <summary>
        /// Same parse, cast and look up as GetJobTypeTranslation, over the alarm table. A parse
        /// failure or a missing AlarmType logs a warning and yields the general Unknown text.
        /// </summary>
        private static string GetAlarmTypeTranslation(IReadOnlyDictionary<AlarmType, LogValue> alarmTypeDescriptions,
            IDictionary<LogKey, string> keys, string keyValue) {
            if (!int.TryParse(keyValue, NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int parsed)) {
                Log.Warn($"Unable to parse keyValue {keyValue} to {nameof(AlarmType)}");
                return Core.Properties.Resources.Unknown;
            }

            AlarmType alarm = (AlarmType)parsed;
            if (alarmTypeDescriptions.TryGetValue(alarm, out LogValue translated)) {
                return translated.ToDescription(keys);
            }

            Log.Warn($"Translation not available for {nameof(AlarmType)}: {alarm}");

            return Core.Properties.Resources.Unknown;
        }

        /// <summary>
        /// Builds the disk-access-denied system-event text. param is unboxed to bool, so whatever
        /// LogValue hands in must be a boxed bool; null or another type makes the cast throw. With
        /// no usable DatabaseDirectoryPath (missing, null, empty or "-") the short message is
        /// returned regardless of the flag. Otherwise the directory is formatted into the on or the
        /// off variant, for example the on variant when isTriggerOn is true.
        /// </summary>
        private static string GetDiskAccessDeniedTranslation(IDictionary<LogKey, string> keys, object param) {
            bool isTriggerOn = (bool)param;

            string value = GetKeyValue(keys, LogKey.DatabaseDirectoryPath);
            if (string.IsNullOrEmpty(value) || value == DefaultValue) {
                return Core.Properties.Resources.Log_SystemEvent_DiskAccessDenied;
            }

            return isTriggerOn
                ? Core.Properties.Resources.Log_SystemEvent_DiskAccessDenied_With_Directory_On.FormatUI(value)
                : Core.Properties.Resources.Log_SystemEvent_DiskAccessDenied_With_Directory_Off.FormatUI(value);
        }

        /// <summary>
        /// Maps a stored boolean string to the redacted-recording text, or to an empty string when
        /// false. Convert.ToBoolean accepts "True" or "False" in any case with surrounding
        /// whitespace and treats null as false, but throws FormatException on an empty string, "1"
        /// or "yes". The keys argument is not read.
        /// </summary>
        private static string GetRecordingIsRedactedTranslation(IDictionary<LogKey, string> keys, string keyValue) {
            if (!Convert.ToBoolean(keyValue, CultureInfo.CurrentCulture)) {
                return string.Empty;
            }
            return Core.Properties.Resources.LogTranslator_Recording_is_redacted;
        }

        /// <summary>
        /// A missing key and a key whose value is null both become DefaultValue, but an empty
        /// string is returned as is, so callers that care must test for both.
        /// </summary>
        private static string GetKeyValue(IDictionary<LogKey, string> keys, LogKey key) {
            return keys.TryGetValue(key, out string value) ? value ?? DefaultValue : DefaultValue;
        }

        /// <summary>
        /// Entries with blank text never match. Each {n} placeholder is replaced by a single space
        /// before the substring test, so placeholder digits are not searchable. Trace: "Camera {0}
        /// added" becomes "Camera   added"; the filter "0" no longer matches, and neither does
        /// "Camera added", because three spaces now separate the words. Only digit placeholders are
        /// removed; named braces stay as text.
        /// </summary>
        private static bool ContainsFilter(LogValue value, string filter) {
            if (string.IsNullOrWhiteSpace(value.Translation)) {
                return false;
            }

            string translation = Regex.Replace(value.Translation, @"{[\d]+}", " ");
            return translation.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Collects every DetailedLogType template into one dictionary. Each helper adds its own
        /// group, and because Dictionary.Add throws ArgumentException on a duplicate key, a type
        /// added by two helpers makes the constructor fail. Apart from which call would throw
        /// first, the call order does not change the result.
        /// </summary>
        private static IReadOnlyDictionary<DetailedLogType, LogValue> AddDescriptions(
            IReadOnlyDictionary<SystemEventTrigger, LogValue> systemEventDescriptions,
            IReadOnlyDictionary<AlarmType, LogValue> alarmTypeDescriptions,
            IReadOnlyDictionary<JobType, LogValue> jobTypes) {
            var descriptions = new Dictionary<DetailedLogType, LogValue>();

            AddUserDescriptions(descriptions);
            AddSchedulesDescriptions(descriptions);
            AddRulesDescriptions(descriptions);
            AddCameraDescriptions(descriptions);
            AddViewsDescriptions(descriptions);
            AddIoPortsDescriptions(descriptions);
            AddStreamingDescriptions(descriptions);
            AddPtzAutoTrackingDescriptions(descriptions);
            AddRecordingStorageDescriptions(descriptions);
            AddExportDescriptions(descriptions);
            AddLicenseDescriptions(descriptions);
            AddMailDescriptions(descriptions);
            AddBookmarkDescriptions(descriptions);
            AddAcsApiDescriptions(descriptions);
            AddAcapDescriptions(descriptions);
            AddAssignIpDescriptions(descriptions);
            AddConfigureDevicesDescriptions(descriptions);
            AddRestorePointDescriptions(descriptions);
            AddFirmwareDescriptions(descriptions);
            AddFactoryResetDescriptions(descriptions);
            AddReplaceDeviceDescriptions(descriptions);
            AddRestartDeviceDescriptions(descriptions);
            AddSetDateAndTimeDescriptions(descriptions);
            AddSetPasswordDescriptions(descriptions);
            AddCollectDataDescriptions(descriptions);
            AddAccessControlDescriptions(descriptions);
            AddSpeakAndCallDescriptions(descriptions);
            AddObsoleteDescriptions(descriptions);
            AddSoftwareUpgradeCheckDescriptions(descriptions);
            AddInstallationVerifierDescriptions(descriptions);
            AddCertificateDescriptions(descriptions);
            AddExternalDataDescriptions(descriptions);
            AddExternalDataSourceDescriptions(descriptions);
            AddServerLanguageDescriptions(descriptions);
            // The only helper given the system-event and alarm tables, so entries that render a
            // nested trigger or alarm value are registered here.
            AddGeneralDescriptions(descriptions, systemEventDescriptions, alarmTypeDescriptions);
            // Receives the job table, which the job lifecycle lambdas capture for use at display
            // time.
            AddJobDescriptions(descriptions, jobTypes);
            AddPluginDescriptions(descriptions);
            AddDeviceTabDescriptions(descriptions);
            AddProxyPostBufferDescriptions(descriptions);
            AddActionDescriptions(descriptions);
            AddUpdateServiceAgentDescriptions(descriptions);
            AddDirectoryEntryDescriptions(descriptions);
            AddSystemBackupStartedDescriptions(descriptions);
            // Returned through the read-only interface. The constructor is the only writer, which
            // lets concurrent readers share the single instance.
            return descriptions;
        }

        /// <summary>
        /// Registers the six job lifecycle messages. All of them carry LogKey.JobType plus a
        /// KeyTranslations entry for that key, which sends the raw numeric value through
        /// GetJobTypeTranslation with the captured job table. Each LogValue gets its own
        /// KeyTranslations dictionary, but all six lambdas behave the same.
        /// </summary>
        private static void AddJobDescriptions(IDictionary<DetailedLogType, LogValue> descriptions,
            IReadOnlyDictionary<JobType, LogValue> jobTypes) {

            // Example: for keys {JobType: "2"} the lambda receives "2", looks up (JobType)2 in
            // jobTypes, and returns that entry's text, rendered from the same keys, in place of
            // the raw number.
            descriptions.Add(DetailedLogType.JobPending, new LogValue(
                Resources.Log_JobPending, LogKey.JobType) {
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, value) => GetJobTypeTranslation(jobTypes, keys, value)}
                }
            });
            descriptions.Add(DetailedLogType.JobOngoing, new LogValue(
                Resources.Log_JobOngoing, LogKey.JobType) {
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, keyValue) => GetJobTypeTranslation(jobTypes, keys, keyValue)}
                }
            });

            descriptions.Add(DetailedLogType.JobCanceling, new LogValue(
                Resources.Log_JobCanceling, LogKey.JobType) {
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, keyValue) => GetJobTypeTranslation(jobTypes, keys, keyValue)}
                }
            });
            descriptions.Add(DetailedLogType.JobCanceled, new LogValue(
                Resources.Log_JobCanceled, LogKey.JobType) {
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, keyValue) => GetJobTypeTranslation(jobTypes, keys, keyValue)}
                }
            });
            descriptions.Add(DetailedLogType.JobFailed, new LogValue(
                Resources.Log_JobFailed, LogKey.JobType){
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, keyValue) => GetJobTypeTranslation(jobTypes, keys, keyValue)}
                }
            });
            descriptions.Add(DetailedLogType.JobFinished, new LogValue(
                Resources.Log_JobFinished, LogKey.JobType){
                KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                    { LogKey.JobType, (keys, keyValue) => GetJobTypeTranslation(jobTypes, keys, keyValue)}
                }
            });
        }

        /// <summary>
        /// The template holds nothing but the {0} placeholder and lists a single key, Message, so
        /// no resource wording is added around the plugin's own text.
        /// </summary>
        private static void AddPluginDescriptions(
            IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.PluginLogMessage, new LogValue("{0}", LogKey.Message));
        }

        /// <summary>
        /// Opening and closing a device configuration tab are both identified only by CameraName.
        /// </summary>
        private static void AddDeviceTabDescriptions(
            IDictionary<DetailedLogType, LogValue> descriptions) {

            descriptions.Add(DetailedLogType.OpenDeviceConfigurationTab,
                new LogValue(
                    Resources.Opened_device_configuration_tab,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.CloseDeviceConfigurationTab,
                new LogValue(
                    Resources.Closed_device_configuration_tab,
                    LogKey.CameraName));
        }

        /// <summary>
        /// Certificate, 802.1X and HTTPS operations follow one pattern: Started, AlreadyStarted,
        /// Successful, Canceled and Failed, each reading DeviceKeysStore and DeviceAddress. Each
        /// AlreadyStarted type uses a resource whose name ends in WasStarted, so searching by type
        /// name will not find its resource. The settings-updated entries further down use
        /// CameraName, and the last four entries take no keys.
        /// </summary>
        private static void AddCertificateDescriptions(
            IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.DeleteCertificatesStarted,
                new LogValue(
                    Resources.Log_DeleteCertificatesStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DeleteCertificatesAlreadyStarted,
                new LogValue(
                    Resources.Log_DeleteCertificatesWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DeleteCertificatesSuccessful,
                new LogValue(
                    Resources.Log_DeleteCertificatesSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DeleteCertificatesCanceled,
                new LogValue(
                    Resources.Log_DeleteCertificatesCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DeleteCertificatesFailed,
                new LogValue(
                    Resources.Log_DeleteCertificatesFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));


            // Installing certificates uses the same five states and the same two keys as deleting
            // them.
            descriptions.Add(DetailedLogType.InstallCertificatesStarted,
                new LogValue(
                    Resources.Log_InstallCertificatesStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.InstallCertificatesAlreadyStarted,
                new LogValue(
                    Resources.Log_InstallCertificatesWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.InstallCertificatesSuccessful,
                new LogValue(
                    Resources.Log_InstallCertificatesSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.InstallCertificatesCanceled,
                new LogValue(
                    Resources.Log_InstallCertificatesCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.InstallCertificatesFailed,
                new LogValue(
                    Resources.Log_InstallCertificatesFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));


            // Enabling 802.1X follows the same pattern; the disable group below mirrors it with
            // its own resources.
            descriptions.Add(DetailedLogType.EnableDot1XStarted,
                new LogValue(
                    Resources.Log_EnableDot1XStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.EnableDot1XAlreadyStarted,
                new LogValue(
                    Resources.Log_EnableDot1XWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.EnableDot1XSuccessful,
                new LogValue(
                    Resources.Log_EnableDot1XSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.EnableDot1XCanceled,
                new LogValue(
                    Resources.Log_EnableDot1XCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.EnableDot1XFailed,
                new LogValue(
                    Resources.Log_EnableDot1XFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));


            descriptions.Add(DetailedLogType.DisableDot1XStarted,
                new LogValue(
                    Resources.Log_DisableDot1XStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DisableDot1XAlreadyStarted,
                new LogValue(
                    Resources.Log_DisableDot1XWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DisableDot1XSuccessful,
                new LogValue(
                    Resources.Log_DisableDot1XSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DisableDot1XCanceled,
                new LogValue(
                    Resources.Log_DisableDot1XCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DisableDot1XFailed,
                new LogValue(
                    Resources.Log_DisableDot1XFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));


            // The HTTPS enable group registers AlreadyStarted before Started, unlike the other
            // groups. The order of Add calls has no effect on lookups.
            descriptions.Add(DetailedLogType.HttpsEnableAlreadyStarted,
                new LogValue(Resources.Log_HttpsEnableWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsEnableStarted,
                new LogValue(
                    Resources.Log_HttpsEnableStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsEnableSuccessful,
                new LogValue(
                    Resources.Log_HttpsEnableSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsEnableCanceled,
                new LogValue(
                    Resources.Log_HttpsEnableCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsEnableFailed,
                new LogValue(
                    Resources.Log_HttpsEnableFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));

            // A lost connection during HTTPS work is recorded as its own type but reads the same
            // two device keys.
            descriptions.Add(DetailedLogType.HttpsLostConnection, new LogValue(
                Resources.Log_HttpsLostConnection,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));

            descriptions.Add(DetailedLogType.HttpsDisableAlreadyStarted,
                new LogValue(
                    Resources.Log_HttpsDisableWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsDisableStarted,
                new LogValue(
                    Resources.Log_HttpsDisableStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsDisableSuccessful,
                new LogValue(
                    Resources.Log_HttpsDisableSuccessful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsDisableCanceled,
                new LogValue(
                    Resources.Log_HttpsDisableCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.HttpsDisableFailed,
                new LogValue(
                    Resources.Log_HttpsDisableFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));


            // Renewal has only three outcomes, with communication failure kept separate from other
            // failures.
            descriptions.Add(DetailedLogType.RenewCertificatesSuccessful,
                new LogValue(
                    Resources.Log_RenewCertificatesSuccesful,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RenewCertificatesCommunicationFailed,
                new LogValue(
                    Resources.Log_RenewCertificatesCommunicationError,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RenewCertificatesFailed,
                new LogValue(
                    Resources.Log_RenewCertificatesFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));

            // Each settings type has a plain Updated form and an AlreadyUpdated form backed by a
            // WasUpdated resource; both read only CameraName.
            descriptions.Add(DetailedLogType.CASettingsAlreadyUpdated,
                new LogValue(
                    Resources.Log_CASettingsWasUpdated,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.CASettingsUpdated, new LogValue(
                Resources.Log_CASettingsUpdated,
                LogKey.CameraName));

            descriptions.Add(DetailedLogType.Dot1XSettingsAlreadyUpdated,
                new LogValue(
                    Resources.Log_Dot1XSettingsWasUpdated,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.Dot1XSettingsUpdated,
                new LogValue(
                    Resources.Log_Dot1XSettingsUpdated,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.HttpsSettingsAlreadyUpdated,
                new LogValue(
                    Resources.Log_HttpsSettingsWasUpdated,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.HttpsSettingsUpdated,
                new LogValue(
                    Resources.Log_HttpsSettingsUpdated,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.CertificateSettingsAlreadyUpdated,
                new LogValue(
                    Resources.Log_CertificateSettingsWasUpdated,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.CertificateSettingsUpdated,
                new LogValue(
                    Resources.Log_CertificateSettingsUpdated,
                    LogKey.CameraName));

            // The saved-certificate and remoting-renewal messages list no keys, so their text is
            // the resource as is.
            descriptions.Add(DetailedLogType.CertificateWasSaved,
                new LogValue(
                    Resources.Log_CertificateWasSaved));

            descriptions.Add(DetailedLogType.CertificateWithPrivateKeyWasSaved,
                new LogValue(
                    Resources.Log_CertificateWasSavedWithKey));

            descriptions.Add(DetailedLogType.RemotingCertificateRenewSuccess,
                new LogValue(
                    Resources.Log_RemotingCertificateRenewSuccess));

            descriptions.Add(DetailedLogType.RemotingCertificateRenewFail,
                new LogValue(
                    Resources.Log_RemotingCertificateRenewFailed));
        }

        /// <summary>
        /// Installation verifier start, cancel, fail and end messages take no keys.
        /// </summary>
        private static void AddInstallationVerifierDescriptions(
            IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.InstallationVerifierStart,
                new LogValue(
                    Resources.Log_InstallationVerifierStarted));
            descriptions.Add(DetailedLogType.InstallationVerifierCanceled,
                new LogValue(
                    Resources.Log_InstallationVerifierCancelled));
            descriptions.Add(DetailedLogType.InstallationVerifierFail,
                new LogValue(
                    Resources.Log_InstallationVerifierFailed));
            descriptions.Add(DetailedLogType.InstallationVerifierEnd,
                new LogValue(
                    Resources.Log_InstallationVerifierFinished));
        }

        /// <summary>
        /// Upgrade-check messages take no keys. The two interval types each cover one fixed
        /// interval rather than carrying the interval as a value.
        /// </summary>
        private static void AddSoftwareUpgradeCheckDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.SoftwareUpgradeCheckIntervalChangedToNever,
                new LogValue(
                    Resources
                        .Log_SoftwareUpgradeCheckIntervalChangedToNever)
                );
            descriptions.Add(DetailedLogType.SoftwareUpgradeCheckIntervalChangedToEveryStartup,
                new LogValue(
                    Resources
                        .Log_SoftwareUpgradeCheckIntervalChangedToEveryStartup));
            descriptions.Add(DetailedLogType.SoftwareUpgradeCheckPerformed,
                new LogValue(
                    Resources.Log_SoftwareUpgradeCheckPerformed));
        }

        /// <summary>
        /// Registering these types keeps ToDescription producing real text for them instead of
        /// Unknown. Only the address-change entry reads two keys, MacAddress and DeviceAddress.
        /// </summary>
        private static void AddObsoleteDescriptions(
            IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.UserOperationStarted,
                new LogValue(
                    Resources.Log_DeviceUserOperationStarted));
            descriptions.Add(DetailedLogType.DiscoveredDeviceAddressChange,
                new LogValue(Resources.Log_DiscoveredDeviceAddressChanged,
                    LogKey.MacAddress, LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.DeviceRestartStarted, new LogValue(
                Resources.Log_DeviceRestartStarted,
                LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.FirmwareImporting, new LogValue(
                Resources.Log_FirmwareImporting));
            descriptions.Add(DetailedLogType.FirmwareDownloading,
                new LogValue(Resources.Log_FirmwareDownloading));
            descriptions.Add(DetailedLogType.LiveViewSettingsEdited,
                new LogValue(Resources.Log_LiveViewSettingsEdited));
        }

        /// <summary>
        /// Speak and call events are identified only by CameraName.
        /// </summary>
        private static void AddSpeakAndCallDescriptions(
          IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.SpeakStarted, new LogValue(
                Resources.Log_SpeakStarted,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.SpeakStopped, new LogValue(
                Resources.Log_SpeakStopped,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CallIncomingAnswer,
                new LogValue(
                    Resources.Log_CallAnswer,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.CallIncomingIgnore,
                new LogValue(
                    Resources.Log_CallIgnore,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.CallIncomingEnd, new LogValue(
                Resources.Log_CallEnd,
                LogKey.CameraName));
        }

        /// <summary>
        /// Door actions and door events read DeviceName. Access-point "in" events read
        /// AccessPointName, while access-point "out" events read ExtTokenId. The record writer must
        /// supply whichever key the matching type lists, or the value falls back to "-" where
        /// GetKeyValue is used.
        /// </summary>
        private static void AddAccessControlDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {

            descriptions.Add(DetailedLogType.ActionLockDoor, new LogValue(
                Resources.Log_ActionLockDoor,
                LogKey.DeviceName));
            descriptions.Add(DetailedLogType.ActionUnlockDoor,
                new LogValue(
                    Resources.Log_ActionUnlockDoor,
                    LogKey.DeviceName));
            descriptions.Add(DetailedLogType.ActionAccessDoor,
                new LogValue(
                    Resources.Log_ActionAccessDoor,
                    LogKey.DeviceName));
            descriptions.Add(DetailedLogType.DoorEventDetectedOn,
                new LogValue(
                    Resources.Log_DoorEventDetectedOn,
                    LogKey.DeviceName));
            descriptions.Add(DetailedLogType.DoorEventDetectedOff,
                new LogValue(
                    Resources.Log_DoorEventDetectedOff,
                    LogKey.DeviceName));
            descriptions.Add(DetailedLogType.AccessPointInEventDetectedOn,
                new LogValue(
                    Resources.Log_AccessPointInEventDetectedOn,
                    LogKey.AccessPointName));
            descriptions.Add(DetailedLogType.AccessPointInEventDetectedOff,
                new LogValue(
                    Resources.Log_AccessPointInEventDetectedOff,
                    LogKey.AccessPointName));
            // Note the different key from the "in" pair above: these two read ExtTokenId.
            descriptions.Add(DetailedLogType.AccessPointOutEventDetectedOn,
                new LogValue(
                    Resources.Log_AccessPointOutEventDetectedOn,
                    LogKey.ExtTokenId));
            descriptions.Add(DetailedLogType.AccessPointOutEventDetectedOff,
                new LogValue(
                    Resources.Log_AccessPointOutEventDetectedOff,
                    LogKey.ExtTokenId));
        }

        /// <summary>
        /// Collect-data outcomes read DeviceKeysStore and DeviceAddress; AlreadyStarted maps to a
        /// WasStarted resource as elsewhere.
        /// </summary>
        private static void AddCollectDataDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.CollectDataAlreadyStarted,
                new LogValue(
                    Resources.Log_CollectDataWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CollectDataStarted,
                new LogValue(
                    Resources.Log_CollectDataStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CollectDataFinished,
                new LogValue(
                    Resources.Log_CollectDataFinished,
                    LogKey.DeviceKeysStore, LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CollectDataCanceled,
                new LogValue(
                    Resources.Log_CollectDataCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CollectDataError, new LogValue(
                Resources.Log_CollectDataError,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
        }

        /// <summary>
        /// Five date and time types share the two device keys, including separate started and
        /// completed event-log forms.
        /// </summary>
        private static void AddSetDateAndTimeDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.SetDateTime,
                new LogValue(
                    Resources.Log_SetDateTime,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDateTimeStartedEventLog,
                new LogValue(
                    Resources.Log_SetDateTimeStartedEventLog,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDateTimeEventLog, new LogValue(
                Resources.Log_SetDateTimeEventLog,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDateTimeCanceled, new LogValue(
                Resources.Log_SetDateTimeCanceled,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDateTimeFailed, new LogValue(
                Resources.Log_SetDateTimeFailed,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));

        }

        /// <summary>
        /// Restart outcomes read DeviceKeysStore and DeviceAddress.
        /// </summary>
        private static void AddRestartDeviceDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.RestartDevice,
                new LogValue(
                    Resources.Log_RestartDevice,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            // The AlreadyStarted type here is backed by a resource named RestartDeviceStarted, not
            // RestartDeviceWasStarted; keep this pairing when editing the resource.
            descriptions.Add(DetailedLogType.RestartDeviceAlreadyStarted,
                new LogValue(
                    Resources.Log_RestartDeviceStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestartDeviceFinished, new LogValue(
                Resources.Log_RestartDeviceFinished,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestartDeviceCanceled, new LogValue(
                Resources.Log_RestartDeviceCanceled,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestartDeviceError, new LogValue(
                Resources.Log_RestartDeviceError,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));

        }

        /// <summary>
        /// Factory-reset outcomes use the same five-state pattern and the same two device keys.
        /// </summary>
        private static void AddFactoryResetDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.FactoryResetAlreadyStarted,
                new LogValue(
                    Resources.Log_FactoryResetWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.FactoryResetStarted,
                new LogValue(
                    Resources.Log_FactoryResetStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.FactoryResetFinished,
                new LogValue(
                    Resources.Log_FactoryResetFinished,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.FactoryResetCanceled,
                new LogValue(
                    Resources.Log_FactoryResetCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.FactoryResetFailed,
                new LogValue(
                    Resources.Log_FactoryResetFailed,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
        }

        /// <summary>
        /// Covers three families that all read DeviceKeysStore and DeviceAddress: manual restore
        /// points, nightly restore points (which add a NoChanges state) and device restores.
        /// </summary>
        private static void AddRestorePointDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            // Several manual restore-point types use resources prefixed LogTranslator_ rather than
            // Log_, while CreateRestorePointStarted uses a Log_ resource.
            descriptions.Add(DetailedLogType.CreateRestorePointsAlreadyStarted,
                new LogValue(
                    Resources.LogTranslator_CreateRestorePointsWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CreateRestorePointStarted,
                new LogValue(
                    Resources.Log_CreateRestorePointStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CreateRestorePointFinished,
                new LogValue(
                    Resources.LogTranslator_CreateRestorePointsFinished,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CreateRestorePointCanceled,
                new LogValue(
                    Resources.LogTranslator_CreateRestorePointsCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.CreateRestorePointError,
                new LogValue(
                    Resources.LogTranslator_CreateRestorePointsError,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            // The nightly family has NoChanges in place of an already-started state.
            descriptions.Add(DetailedLogType.NightlyRestorePointStarted,
                new LogValue(
                    Resources.Log_NightlyRestorePointStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.NightlyRestorePointFinished,
                new LogValue(
                    Resources.Log_NightlyRestorePointFinished,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.NightlyRestorePointNoChanges,
                new LogValue(
                    Resources.Log_NightlyRestorePointNoChanges,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.NightlyRestorePointCanceled,
                new LogValue(
                    Resources.Log_NightlyRestorePointCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.NightlyRestorePointError, new LogValue(
                Resources.Log_NightlyRestorePointsError,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));

            // The device restore family returns to the usual already-started, started, finished,
            // canceled and error states.
            descriptions.Add(DetailedLogType.RestoreDevicesAlreadyStarted,
                new LogValue(
                    Resources.Log_RestoreDevicesWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestoreDevicesStarted,
                new LogValue(
                    Resources.Log_RestoreDevicesStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestoreDevicesFinished,
                new LogValue(
                    Resources.Log_RestoreDevicesFinished,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestoreDevicesCanceled,
                new LogValue(
                    Resources.Log_RestoreDevicesCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.RestoreDevicesError, new LogValue(
                Resources.Log_RestoreDevicesError,
                LogKey.DeviceKeysStore,
                LogKey.DeviceAddress));
        }

        /// <summary>
        /// Retrieving a device configuration has only a started type; setting a configuration has
        /// the full set of states.
        /// </summary>
        private static void AddConfigureDevicesDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.RetrieveDeviceConfigurationStarted,
                new LogValue(
                    Resources.Log_RetrieveDeviceConfiguration,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDeviceConfigurationAlreadyStarted,
                new LogValue(
                    Resources.Log_SetDeviceConfigurationWasStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDeviceConfigurationStarted,
                new LogValue(
                    Resources.Log_SetDeviceConfigurationStarted,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDeviceConfigurationSuccess,
                new LogValue(
                    Resources.Log_SetDeviceConfigurationSuccess,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDeviceConfigurationCanceled,
                new LogValue(
                    Resources.Log_SetDeviceConfigurationCanceled,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
            descriptions.Add(DetailedLogType.SetDeviceConfigurationError,
                new LogValue(
                    Resources.Log_SetDeviceConfigurationError,
                    LogKey.DeviceKeysStore,
                    LogKey.DeviceAddress));
        }

        /// <summary>
        /// Entries from the external API mix keys: snapshots read CameraName then UserName, while
        /// playback and recording snapshots list UserName first. Searching goes by the template,
        /// not by the keys.
        /// </summary>
        private static void AddAcsApiDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.SnapshotAcsApi, new LogValue(
                Resources.Log_SnapshotAcsApi,
                LogKey.CameraName,
                LogKey.UserName));
            descriptions.Add(DetailedLogType.LiveStreamingStartedAcsApi,
                new LogValue(
                    Resources.Log_LiveStreamingStartedAcsApi,
                    LogKey.CameraName));
            // The recording search is identified by the API user and session keys, not by a
            // camera.
            descriptions.Add(DetailedLogType.RecordingSearchPerformedAcsApi,
                new LogValue(
                    Resources.Log_RecordingSearchPerformedAcsApi,
                    LogKey.AcsApiUser,
                    LogKey.AcsApiSession));
            descriptions.Add(DetailedLogType.PlaybackStartedAcsApi,
                new LogValue(
                    Resources.Log_PlaybackStartedAcsApi,
                    LogKey.UserName,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.RecordingSnapshotAcsApi,
                new LogValue(
                    Resources.Log_RecordingSnapshotAcsApi,
                    LogKey.UserName,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.AudioTransmissionStartedAcsApi,
                new LogValue(
                    Resources.Log_AudioTransmissionStartedAcsApi,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.OnScreenControlTriggeredAcsApi,
                new LogValue(
                    Resources.Log_OnScreenControlTriggeredAcsApi,
                    LogKey.OnScreenControlName,
                    LogKey.CameraName));
        }

        /// <summary>
        /// Bookmark add, edit and delete read only BookmarkId.
        /// </summary>
        private static void AddBookmarkDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.BookmarkAdded, new LogValue(
                Resources.Log_BookmarkAdded,
                LogKey.BookmarkId));
            descriptions.Add(DetailedLogType.BookmarkEdited, new LogValue(
                Resources.Log_BookmarkEdited,
                LogKey.BookmarkId));
            descriptions.Add(DetailedLogType.BookmarkDeleted, new LogValue(
                Resources.Log_BookmarkDeleted,
                LogKey.BookmarkId));
        }

        /// <summary>
        /// The three license types read ProductName and LicenseKey.
        /// </summary>
        private static void AddLicenseDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.LicenseAdded, new LogValue(
                Resources.Log_LicenseAdded,
                LogKey.ProductName, LogKey.LicenseKey));
            descriptions.Add(DetailedLogType.LicenseAddedGrace,
                new LogValue(
                    Resources.Log_LicenseAddedGrace,
                    LogKey.ProductName, LogKey.LicenseKey));
            descriptions.Add(DetailedLogType.LicenseGraceConversion,
                new LogValue(
                    Resources.Log_LicenseGraceConversion,
                    LogKey.ProductName, LogKey.LicenseKey));
        }

        /// <summary>
        /// Export messages mostly read ExportId. Completed adds ExportedRecordings, and the
        /// no-recordings, already-started and configuration-edited types take no keys.
        /// </summary>
        private static void AddExportDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.RecordingExportStarted,
                new LogValue(
                    Resources.Log_RecordingExportStarted,
                    LogKey.ExportId));
            // External export reads start and end times from keys of their own, ExternalStartTime
            // and ExternalEndTime, not StartTime and EndTime.
            descriptions.Add(DetailedLogType.ExternalRecordingExport,
                new LogValue(
                    Resources.Log_ExternalRecordingExport, 
                    LogKey.ExternalStartTime,
                    LogKey.ExternalEndTime,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.RecordingExportCompleted,
                new LogValue(
                    Resources.Log_RecordingExportCompleted,
                    LogKey.ExportedRecordings,
                    LogKey.ExportId));
            descriptions.Add(DetailedLogType.RecordingExportCompletedNoRecordings,
                new LogValue(
                    Resources.Log_RecordingExportCompletedNoRecordings));
            descriptions.Add(DetailedLogType.RecordingExportAlreadyStarted,
                new LogValue(
                    Resources.Log_RecordingExportAlreadyStarted));
            descriptions.Add(DetailedLogType.RecordingExportFailed,
                new LogValue(
                    Resources.Log_RecordingExportFailed,
                    LogKey.ExportId));
            descriptions.Add(DetailedLogType.RecordingExportConfigurationEdited,
                new LogValue(
                    Resources.Log_RecordingExportConfigurationEdited));
            descriptions.Add(DetailedLogType.RecordingExportDiskSpaceShortage,
                new LogValue(
                    Resources.Log_RecordingExportDiskSpaceShortage,
                    LogKey.ExportId));

            // The body-worn upload limit message reads UploadDays, registered with the export
            // group.
            descriptions.Add(DetailedLogType.BodyWornUploadLimitReached,
                new LogValue(
                    Resources.Log_BodyWornUploadLimitReached,
                    LogKey.UploadDays));
        }

        /// <summary>
        /// Recording and storage messages. Camera-related entries read CameraName, disk entries
        /// read DatabaseName, and body-worn upload entries read StartTime, EndTime and CameraName.
        /// </summary>
        private static void AddRecordingStorageDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.RecordingStorageSettingsEdited,
                new LogValue(
                    Resources.Log_RecordingStorageSettingsEdited));
            descriptions.Add(DetailedLogType.MotionDetectionEdited,
                new LogValue(
                    Resources.Log_MotionDetectionEdited,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.ManualRecordingEdited, new LogValue(
                Resources.Log_ManualRecordingEdited,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraMotionDetectionEdited,
                new LogValue(
                    Resources.Log_CameraMotionDetectionEdited,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.ManualRecordingStarted,
                new LogValue(
                    Resources.Log_ManualRecordingStarted,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.ManualRecordingStopped,
                new LogValue(
                    Resources.Log_ManualRecordingStopped,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.MotionDetectionOn, new LogValue(
                Resources.Log_MotionDetectionOn,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.MotionDetectionOff,
                new LogValue(
                    Resources.Log_MotionDetectionOff,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.RecordingStarted, new LogValue(
                Resources.Log_RecordingStarted,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.RecordingStopped, new LogValue(
                Resources.Log_RecordingStopped,
                LogKey.CameraName));

            descriptions.Add(DetailedLogType.RecordingFailCameraAccess,
                new LogValue(
                    Resources.Log_RecordingFailCameraAccess,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.RecordingFailure, new LogValue(
                Resources.Log_RecordingFailure,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.RecordingAudioFailure,
                new LogValue(
                    Resources.Log_RecordingAudioFailure,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.MotionWindowsNotFound,
                new LogValue(
                    Resources.Log_MotionWindowsNotFound,
                    LogKey.CameraName));
            // This is the DetailedLogType for disk access denial, with a fixed template and
            // DatabaseName. The system-event trigger of the same name is handled separately by
            // GetDiskAccessDeniedTranslation.
            descriptions.Add(DetailedLogType.DiskAccessDenied,
                new LogValue(
                    Resources.Log_DiskAccessDenied,
                    LogKey.DatabaseName));
            descriptions.Add(DetailedLogType.DiskNotFound, new LogValue(
                Resources.Log_DiskNotFound,
                LogKey.DatabaseName));
            descriptions.Add(DetailedLogType.DiskFull, new LogValue(
                Resources.Log_DiskFull,
                LogKey.DatabaseName));
            descriptions.Add(DetailedLogType.IntrudingDiskData, new LogValue(
                Resources.Log_IntrudingDiskData,
                LogKey.DatabaseName));
            // Locking and unlocking deletion record both the camera and the user.
            descriptions.Add(DetailedLogType.DeletionLocked, new LogValue(
                Resources.Log_DeletionLocked,
                LogKey.CameraName, LogKey.UserName));
            descriptions.Add(DetailedLogType.DeletionUnlocked,
                new LogValue(
                    Resources.Log_DeletionUnlocked,
                    LogKey.CameraName,
                    LogKey.UserName));
            descriptions.Add(DetailedLogType.MediaProfilesEdited,
                new LogValue(
                    Resources.Log_MediaProfilesEdited));

            // Uploaded and failed uploads carry a time range; the started type lists only the
            // camera.
            descriptions.Add(DetailedLogType.BodyWornRecordingUploaded,
              new LogValue(
                  Resources.Log_BodyWornRecordingUploaded,
                  LogKey.StartTime,
                  LogKey.EndTime,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.BodyWornRecordingUploadStarted,
              new LogValue(
                  Resources.Log_BodyWornRecordingUploadStarted,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.BodyWornRecordingUploadFailed,
              new LogValue(
                  Resources.Log_BodyWornRecordingUploadFailed,
                  LogKey.StartTime,
                  LogKey.EndTime,
                  LogKey.CameraName));
        }

        /// <summary>
        /// The four auto-tracking states read only CameraName.
        /// </summary>
        private static void AddPtzAutoTrackingDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.AutotrackingEnabled,
              new LogValue(
                  Resources.Log_AutotrackingEnabled,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.AutotrackingDisabled,
              new LogValue(
                  Resources.Log_AutotrackingDisabled,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.AutotrackingStarted,
              new LogValue(
                  Resources.Log_AutotrackingStarted,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.AutotrackingStopped,
              new LogValue(
                  Resources.Log_AutotrackingStopped,
                  LogKey.CameraName));
        }

        /// <summary>
        /// Live streaming reads CameraName. Playback and the external stream and playback types
        /// read UserName and CameraName.
        /// </summary>
        private static void AddStreamingDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.LiveStreamingStarted,
                new LogValue(
                    Resources.Log_LiveStreamingStarted,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.LiveStreamingStopped,
                new LogValue(
                    Resources.Log_LiveStreamingStopped,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.ExternalLiveStreamStarted,
                new LogValue(
                    Resources.Log_ExternalLiveStreamStarted,
                    LogKey.UserName,
                    LogKey.CameraName));

            descriptions.Add(DetailedLogType.PlaybackStarted, new LogValue(
                Resources.Log_PlaybackStarted,
                LogKey.UserName,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.PlaybackStopped, new LogValue(
                Resources.Log_PlaybackStopped,
                LogKey.UserName,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.ExternalPlaybackStarted,
                new LogValue(
                    Resources.Log_ExternalPlaybackStarted,
                    LogKey.UserName,
                    LogKey.CameraName));

            // A playback change reads a time range and the camera, not the user.
            descriptions.Add(DetailedLogType.PlaybackChanged,
                new LogValue(
                    Resources.Log_PlaybackChanged,
                    LogKey.StartTime,
                    LogKey.EndTime,
                    LogKey.CameraName));
        }

        /// <summary>
        /// Port add, edit and remove read ExtPort. The state-change types add a second key, IoValue
        /// for active states and IoValueInactive for inactive ones.
        /// </summary>
        private static void AddIoPortsDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.IOPortAdded, new LogValue(
                Resources.Log_IOPortAdded,
                LogKey.ExtPort));
            descriptions.Add(DetailedLogType.IOPortEdited, new LogValue(
                Resources.Log_IOPortEdited,
                LogKey.ExtPort));
            descriptions.Add(DetailedLogType.IOPortRemoved,
                new LogValue(
                    Resources.Log_IOPortRemoved,
                    LogKey.ExtPort));
            descriptions.Add(DetailedLogType.OutputActivated,
                new LogValue(
                    Resources.Log_OutputActivated,
                    LogKey.ExtPort,
                    LogKey.IoValue));
            // Inactive states read IoValueInactive, so a record written with IoValue alone does
            // not supply this second value.
            descriptions.Add(DetailedLogType.OutputInactivated,
                new LogValue(
                    Resources.Log_OutputInactivated,
                    LogKey.ExtPort,
                    LogKey.IoValueInactive));
            descriptions.Add(DetailedLogType.IOPortActive, new LogValue(
                Resources.Log_IOPortActive,
                LogKey.ExtPort, LogKey.IoValue));
            descriptions.Add(DetailedLogType.IOPortInactive,
                new LogValue(
                    Resources.Log_IOPortInactive,
                    LogKey.ExtPort,
                    LogKey.IoValueInactive));
            descriptions.Add(DetailedLogType.IOResetActive,
                new LogValue(
                    Resources.Log_IOResetActive,
                    LogKey.ExtPort,
                    LogKey.IoValue));
            descriptions.Add(DetailedLogType.IOResetInactive,
                new LogValue(
                    Resources.Log_IOResetInactive,
                    LogKey.ExtPort,
                    LogKey.IoValueInactive));
        }

        /// <summary>
        /// View and view-folder messages read ViewName. Only the name-changed types add ViewName2,
        /// and EmptyViewsDeleted takes no keys.
        /// </summary>
        private static void AddViewsDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.ViewCreated, new LogValue(
                Resources.Log_ViewCreated,
                LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewFolderCreated,
                new LogValue(
                    Resources.Log_ViewFolderCreated,
                    LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewEdited, new LogValue(
                Resources.Log_ViewEdited,
                LogKey.ViewName));
            // A rename lists both ViewName and ViewName2, which the template uses to show both
            // names.
            descriptions.Add(DetailedLogType.ViewEditedNameChanged,
                new LogValue(
                    Resources.Log_ViewEditedNameChanged,
                    LogKey.ViewName,
                    LogKey.ViewName2));
            descriptions.Add(DetailedLogType.ViewFolderEdited, new LogValue(
                Resources.Log_ViewFolderEdited,
                LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewFolderEditedNameChanged,
                new LogValue(
                    Resources.Log_ViewFolderEditedNameChanged,
                    LogKey.ViewName,
                    LogKey.ViewName2));
            descriptions.Add(DetailedLogType.ViewMoved, new LogValue(
                Resources.Log_ViewMoved,
                LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewFolderMoved, new LogValue(
                Resources.Log_ViewFolderMoved,
                LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewDeleted, new LogValue(
                Resources.Log_ViewDeleted,
                LogKey.ViewName));
            descriptions.Add(DetailedLogType.ViewFolderDeleted,
                new LogValue(
                    Resources.Log_ViewFolderDeleted,
                    LogKey.ViewName));
            descriptions.Add(DetailedLogType.EmptyViewsDeleted, new LogValue(
                Resources.Log_EmptyViewsDeleted));
        }

        /// <summary>
        /// Camera and body-worn device or user messages all read only CameraName.
        /// </summary>
        private static void AddCameraDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.CameraAdded, new LogValue(
                Resources.Log_CameraAdded,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraEdited, new LogValue(
                Resources.Log_CameraEdited,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraRemoved, new LogValue(
                Resources.Log_CameraRemoved,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraEnabled, new LogValue(
                Resources.Log_CameraEnabled,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraDisabled, new LogValue(
                Resources.Log_CameraDisabled,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraStatusDown, new LogValue(
                Resources.Log_CameraStatusDown,
                LogKey.CameraName));
            descriptions.Add(DetailedLogType.CameraStatusUp, new LogValue(
                Resources.Log_CameraStatusUp,
                LogKey.CameraName));

            descriptions.Add(DetailedLogType.BodyWornCameraAdded,
              new LogValue(
                  Resources.Log_BodyWornCameraAdded,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.BodyWornCameraRemoved,
              new LogValue(
                  Resources.Log_BodyWornCameraRemoved,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.BodyWornUserAdded,
              new LogValue(
                  Resources.Log_BodyWornUserAdded,
                  LogKey.CameraName));
            descriptions.Add(DetailedLogType.BodyWornUserEdited,
              new LogValue(
                  Resources.Log_BodyWornUserEdited, 
                  LogKey.CameraName));
        }

        /// <summary>
        /// Rule messages read RuleName. Trigger failures add TriggerName, and action failures add
        /// ConfigurationName before RuleName.
        /// </summary>
        private static void AddRulesDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.RuleCreated, new LogValue(
                Resources.Log_RuleCreated,
                LogKey.RuleName));
            descriptions.Add(DetailedLogType.RuleEdited, new LogValue(
                Resources.Log_RuleEdited,
                LogKey.RuleName));
            descriptions.Add(DetailedLogType.RuleDeleted, new LogValue(
                Resources.Log_RuleDeleted,
                LogKey.RuleName));
            descriptions.Add(DetailedLogType.ContinuousRecordingEdited,
                new LogValue(
                    Resources.Log_ContinuousRecordingEdited,
                    LogKey.CameraName));
            descriptions.Add(DetailedLogType.TriggerNotStarted, new LogValue(
                Resources.Log_TriggerNotStarted,
                LogKey.TriggerName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.TriggerNotStopped, new LogValue(
                Resources.Log_TriggerNotStopped,
                LogKey.TriggerName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.ActionNotActivated,
                new LogValue(
                    Resources.Log_ActionNotActivated,
                    LogKey.ConfigurationName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.ActionNotStarted, new LogValue(
                Resources.Log_ActionNotStarted,
                LogKey.ConfigurationName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.RuleStoppedUnexpectedly,
                new LogValue(
                    Resources.Log_RuleStoppedUnexpectedly,
                    LogKey.RuleName));
            descriptions.Add(DetailedLogType.ActionNotStopped, new LogValue(
                Resources.Log_ActionNotStopped,
                LogKey.ConfigurationName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.ActionNotDeactivated,
                new LogValue(
                    Resources.Log_ActionNotDeactivated,
                    LogKey.ConfigurationName, LogKey.RuleName));
            descriptions.Add(DetailedLogType.RuleNotExecutable, new LogValue(
                Resources.Log_RuleNotExecutable,
                LogKey.RuleName));
            // The key order here is RuleName then ConfigurationName, the reverse of the action
            // entries above, and the template is an alarm resource rather than a Log_ one.
            descriptions.Add(DetailedLogType.MaxRecordActionsReached,
                new LogValue(
                    Resources.Alarm_MaxRecordActionsReached,
                    LogKey.RuleName, LogKey.ConfigurationName));
            // Turning a rule on or off uses resources without the Log_ prefix.
            descriptions.Add(DetailedLogType.TurnRuleOn, new LogValue(
                Resources.RuleTurnedOn,
                LogKey.RuleName));
            descriptions.Add(DetailedLogType.TurnRuleOff, new LogValue(
                Resources.RuleTurnedOff,
                LogKey.RuleName));
        }

        /// <summary>
        /// Schedule messages, including the external API set and unset types, read only
        /// ScheduleSetName.
        /// </summary>
        private static void AddSchedulesDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.ScheduleCreated, new LogValue(
                Resources.Log_ScheduleCreated,
                LogKey.ScheduleSetName));
            descriptions.Add(DetailedLogType.ScheduleEdited, new LogValue(
                Resources.Log_ScheduleEdited,
                LogKey.ScheduleSetName));
            descriptions.Add(DetailedLogType.ScheduleDeleted, new LogValue(
                Resources.Log_ScheduleDeleted,
                LogKey.ScheduleSetName));
            descriptions.Add(DetailedLogType.ScheduleSetUsedAcsApi,
                new LogValue(
                    Resources.Log_ScheduleSetUsedAcsApi,
                    LogKey.ScheduleSetName));
            descriptions.Add(DetailedLogType.ScheduleUnsetUsedAcsApi,
                new LogValue(
                    Resources.Log_ScheduleUnsetUsedAcsApi,
                    LogKey.ScheduleSetName));
        }

        /// <summary>
        /// External data source messages, from the UI or the API, read only
        /// ExternalDataSourceEntity.
        /// </summary>
        private static void AddExternalDataSourceDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.ExternalDataSourceRemoved, new LogValue(
                Resources.Log_ExternalDataSourceRemoved,
                LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceAdded, new LogValue(
                Resources.Log_ExternalDataSourceAdded,
                LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceEdited, new LogValue(
                Resources.Log_ExternalDataSourceEdited,
                LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceAddedAcsApi,
                new LogValue(
                    Resources.Log_ExternalDataSourceAddedAcsApi,
                    LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceRemovedAcsApi,
                new LogValue(
                    Resources.Log_ExternalDataSourceRemovedAcsApi,
                    LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceNameUpdatedAcsApi,
                new LogValue(
                    Resources.Log_ExternalDataSourceNameUpdatedAcsApi,
                    LogKey.ExternalDataSourceEntity));
            descriptions.Add(DetailedLogType.ExternalDataSourceKeyUpdatedAcsApi,
                new LogValue(
                    Resources.Log_ExternalDataSourceKeyUpdatedAcsApi,
                    LogKey.ExternalDataSourceEntity));

        }

        /// <summary>
        /// The new language is read from the LogKey.CultureInfo entry as stored; it is not parsed
        /// into a System.Globalization.CultureInfo here.
        /// </summary>
        private static void AddServerLanguageDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.ServerLanguageChanged, new LogValue(
                Resources.Log_ServerLanguageChanged,
                LogKey.CultureInfo));
        }

        /// <summary>
        /// A single fixed message with no keys.
        /// </summary>
        private static void AddProxyPostBufferDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.ProxyPostBufferOverload, new LogValue(
                Resources.Log_ProxyPostBufferOverload));
        }

        /// <summary>
        /// The manual-update and schedule enable or disable messages are fixed text. The
        /// modified-schedule entry below uses KeyTranslations for both day keys.
        /// </summary>
        private static void AddUpdateServiceAgentDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.UpdateServiceManualUpdate,
                new LogValue(
                    Resources.Log_UpdateServiceManualUpdate));
            descriptions.Add(DetailedLogType.UpdateServiceScheduleEnabled,
                new LogValue(
                    Resources.Log_UpdateServiceScheduleEnabled));
            descriptions.Add(DetailedLogType.UpdateServiceScheduleDisabled,
                new LogValue(
                    Resources.Log_UpdateServiceScheduleDisabled));
            // Both schedule days are converted to day names.
            descriptions.Add(DetailedLogType.UpdateServiceScheduleUpdated,
                new LogValue(
                    Resources.Log_UpdateServiceScheduleModified,
                    LogKey.OldScheduleDay, LogKey.NewScheduleDay) {
                    KeyTranslations = new Dictionary<LogKey, GetKeyTranslationFunc> {
                        { LogKey.OldScheduleDay, (keys, value) => GetDayFromInt(value)},
                        { LogKey.NewScheduleDay, (keys, value) => GetDayFromInt(value)}
                    }
                });
        }

        /// <summary>
        /// Directory search is identified by its own user and session keys.
        /// </summary>
        private static void AddDirectoryEntryDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.DirectoryEntrySearchPerformed,
                new LogValue(
                    Resources.Log_DirectoryEntrySearchPerformedAcsApi,
                    LogKey.DirectoryEntryUser, LogKey.DirectoryEntrySession));
        }

        /// <summary>
        /// The backup-started message reads CameraName.
        /// </summary>
        private static void AddSystemBackupStartedDescriptions(IDictionary<DetailedLogType, LogValue> descriptions) {
            descriptions.Add(DetailedLogType.SystemBackupStarted,
                new LogValue(Resources.Log_SystemBackup_Started, LogKey.CameraName));
        }

        /// <summary>
        /// Converts a stored day number to the current culture's day name. DayOfWeek counts from
        /// Sunday as 0, so "3" becomes Wednesday's name. A value that fails to parse logs a warning
        /// and yields Unknown. A parsed value outside 0 to 6, such as "9", still casts, and
        /// GetDayName then throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetDayFromInt(string keyValue) {
            if (!int.TryParse(keyValue, NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int parsed)) {
                Log.Warn("Unable to parse keyValue {0} to integer", keyValue);
                return Core.Properties.Resources.Unknown;
            }

            // The day name follows CultureInfo.CurrentCulture at the moment of rendering, so the
            // same record can read differently on threads with different cultures.
            return CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((System.DayOfWeek)parsed);
        }

        /// <summary>
        /// The collection initializer calls Add, so a repeated trigger throws during construction.
        /// Two entries read CameraName, three are fixed text, and the disk-access-denied entry is
        /// built from a function, so its text depends on the on/off flag and DatabaseDirectoryPath.
        /// ContainsFilter skips that entry if its Translation is blank.
        /// </summary>
        private static IReadOnlyDictionary<SystemEventTrigger, LogValue> AddSystemEventDescriptions() {
            return new Dictionary<SystemEventTrigger, LogValue> {
                {
                    SystemEventTrigger.RecordingServerLostConnection, new LogValue(
                        Resources.Log_SystemEvent_LostConnection,
                        LogKey.CameraName)
                },
                {
                    SystemEventTrigger.RecordingServerDiskFull, new LogValue(
                        Resources.Log_SystemEvent_DiskFull)
                },
                {
                    SystemEventTrigger.RecordingServerRecordingError, new LogValue(
                        Resources.Log_SystemEvent_RecordingError,
                        LogKey.CameraName)
                },
                {
                    SystemEventTrigger.RecordingServerRecordingAudioError,
                    new LogValue(
                        Resources.Log_SystemEvent_RecordingAudioError,
                        LogKey.CameraName)
                },
                {
                    SystemEventTrigger.RecordingServerCombinedSystemErrors,
                    new LogValue(
                        Resources.Log_SystemEvent_Combined)
                },
                {
                    SystemEventTrigger.RecordingServerDiskAccessDenied,
                    new LogValue(GetDiskAccessDeniedTranslation)
                }
            };
        }

        /// <summary>
        /// Undefined maps to DefaultValue, so it displays as "-" and is found by FindCategory("-").
        /// Any other LogCategoryType value makes ToCategory throw.
        /// </summary>
        private static IReadOnlyDictionary<LogCategoryType, string> AddCategories() {
            return new Dictionary<LogCategoryType, string> {
                { LogCategoryType.Undefined, DefaultValue },
                { LogCategoryType.Info, Resources.Log_Info },
                { LogCategoryType.Error, Resources.Log_Error }
            };
        }
    }
}
