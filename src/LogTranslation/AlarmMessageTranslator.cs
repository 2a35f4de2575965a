/*
 * Turns an alarm type into display text. Two types pass the caller's message through unchanged.
 * Most others pick a resource template and format it with CultureInfo.CurrentCulture, filling its
 * placeholders with values fetched through the getKeyValue callback by AlarmKey. The two
 * unexpected-shutdown types fill in the ProductName of an IProductInformation resolved from
 * ServiceResolver instead. A few types use a template with no arguments, and any type without a
 * case yields the Unknown resource.
 */
using System;
using System.Globalization;
using Telvonex.DependencyInjection;
using CA.Core.ApplicationSettings;
using CA.Core.Properties;
using WindowsClientApi;
using WindowsClientApi.Common.AlarmHandling;

namespace CA.Core.LogTranslation
{
    public static class AlarmMessageTranslator
    {
        /// <summary>
        /// The message parameter is read only by the two pass-through cases. getKeyValue is invoked
        /// once per placeholder, left to right, and not at all for pass-through, no-argument or
        /// shutdown cases. A null callback therefore throws NullReferenceException only for types
        /// that need a key, and a null value returned by the callback is formatted as an empty
        /// string.
        /// </summary>
        public static string Translate(AlarmType alarmType, string message, Func<AlarmKey, string> getKeyValue)
        {
            switch (alarmType)
            {
                // These types already carry their final text, so the message is returned as is,
                // and it may be null.
                case AlarmType.RecordingReachingArchiveMinRetentionTime:
                    return message;
                case AlarmType.Event:
                    return message;
                case AlarmType.MotionDetection:
                    // Example: if getKeyValue maps DeviceName to "Cam 1", the template's {0}
                    // becomes "Cam 1". Only one argument is passed, so a template that used {1}
                    // would throw FormatException.
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_MotionDetection,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.CameraStatusDown:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_CameraStatusDown,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.DiskAccessDenied:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_DiskAccessDenied,
                        getKeyValue(AlarmKey.Disk));
                case AlarmType.WindowsFirewallOn:
                    // Formatting with no arguments still parses the template, so it must hold no
                    // {n} placeholder and any literal braces must be doubled. getKeyValue is not
                    // called.
                    return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Alarm_WindowsFirewallOn_Description);
                case AlarmType.DiskFull:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_DiskFull,
                        getKeyValue(AlarmKey.Disk));
                case AlarmType.IntrudingDiskData:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_IntrudingDiskData,
                        getKeyValue(AlarmKey.Disk));
                case AlarmType.MailNotSent:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_MailNotSent,
                        getKeyValue(AlarmKey.Recipients));
                // The ActionRule value fills {0} and the ActionType value fills {1}, so the
                // resource's placeholder order must follow this argument order.
                case AlarmType.ActionFailingRule:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_ActionFailingRule,
                        getKeyValue(AlarmKey.ActionRule), getKeyValue(AlarmKey.ActionType));
                // The Disable and NoDisable variants pass the same two keys, ActionRule then
                // RuleEntity, and differ only in the template chosen.
                case AlarmType.TriggerFailingRuleDisable:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_TriggerFailingRuleDisable,
                        getKeyValue(AlarmKey.ActionRule), getKeyValue(AlarmKey.RuleEntity));
                case AlarmType.TriggerFailingRuleNoDisable:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_TriggerFailingRuleNoDisable,
                        getKeyValue(AlarmKey.ActionRule), getKeyValue(AlarmKey.RuleEntity));
                case AlarmType.RuleNotExecutable:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RuleNotExecutable,
                        getKeyValue(AlarmKey.ActionRule));
                // Both export alarms fill their template from the RecordingExportStatus value
                // alone.
                case AlarmType.RecordingExportFailed:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RecordingExportFailed,
                        getKeyValue(AlarmKey.RecordingExportStatus));
                case AlarmType.RecordingExportDiskSpaceShortage:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RecordingExportDiskSpaceShortage,
                        getKeyValue(AlarmKey.RecordingExportStatus));
                case AlarmType.FailoverDiskFull:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_FailoverDiskFull,
                        getKeyValue(AlarmKey.DeviceName));
                // The resource key differs from the alarm name here (FailoverDiskAccessError), as
                // it also does for RecordingAlert, which uses Alarm_RecordingError_Description.
                case AlarmType.FailoverDiskError:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_FailoverDiskAccessError,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.AuxDeviceStatusDown:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_AuxDeviceStatusDown_Description,
                        getKeyValue(AlarmKey.DeviceName));
                // DeviceType fills {0} and Device fills {1}. Unlike the other device alarms, this
                // case reads the Device key rather than DeviceName.
                case AlarmType.DeviceStatusDown:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_DeviceStatusDown_Description,
                        getKeyValue(AlarmKey.DeviceType), getKeyValue(AlarmKey.Device));
                case AlarmType.RecordingAlert:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RecordingError_Description,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.RecordingAudioError:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RecordingAudioError_Description,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.StreamingFailureDueToInternalServerError:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_StreamingFailureDueToInternalServerError_Description,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.DatabaseTransactionsHigh:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_DatabaseTransactionsHigh,
                        getKeyValue(AlarmKey.ErrorCode));
                case AlarmType.UnexpectedServerShutdown:
                    // The product name comes from a resolved service, not from the alarm's keys,
                    // and it is resolved again on each call rather than held in a field.
                    var productInformation = ServiceResolver.Resolve<IProductInformation>(); 
                    // This case formats through FormatUI, whereas the service-shutdown case below
                    // uses string.Format with CurrentCulture.
                    return Properties.Resources.Alarm_UnexpectedServerShutdown.FormatUI(productInformation.ProductName);
                case AlarmType.UnexpectedServiceShutdown:
                    // The whole switch block is one scope, so the variable declared in the
                    // previous section is reassigned here; declaring it again with var would not
                    // compile.
                    productInformation = ServiceResolver.Resolve<IProductInformation>();
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_UnexpectedServiceShutdown,
                        productInformation.ProductName);
                case AlarmType.MediaProfilesMissing:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_MediaProfilesMissing,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.ServerStatusDown:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_ServerStatusDown,
                        getKeyValue(AlarmKey.DeviceName));
                // The remote access alarms and the database backup alarm carry no key values, so
                // their templates are used with no arguments.
                case AlarmType.RemoteAccessConnectionError:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RemoteAccessConnectionError);
                case AlarmType.RemoteAccessCredentialsMismatch:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_RemoteAccessCredentialsMismatch);
                case AlarmType.CertificateAuthorityAboutToExpire:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_CertificateAuthorityAboutToExpire,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.CertificateAuthorityExpired:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_CertificateAuthorityExpired,
                        getKeyValue(AlarmKey.DeviceName));
                // The Dot1TX alarm types map to resource keys spelled Dot1X.
                case AlarmType.Dot1TXCACertificateAboutToExpire:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_Dot1XCACertificateAboutToExpire,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.Dot1TXCACertificateExpired:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_Dot1XCACertificateExpired,
                        getKeyValue(AlarmKey.DeviceName));
                case AlarmType.DatabaseBackupCorrupt:
                    return string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Alarm_DatabaseBackupCorrupt);
                // Any alarm type without a case, including a value outside the enum's named
                // members, yields the Unknown resource without using message or getKeyValue.
                default:
                    return Properties.Resources.Unknown;
            }
        }
    }
}
