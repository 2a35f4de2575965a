// Stand-in for the outside WindowsClientApi.Common.AlarmHandling.AlarmKey: the keys of the values an alarm carries (the members CA.Core names).
namespace WindowsClientApi.Common.AlarmHandling
{
    public enum AlarmKey
    {
        ActionRule,
        ActionType,
        Device,
        DeviceName,
        DeviceType,
        Disk,
        ErrorCode,
        Recipients,
        RecordingExportStatus,
        RuleEntity,
    }
}
