/*
 * Supplies fixed placeholder tokens of the form "$(TriggerData.Name)", one per trigger field:
 * type, source, UTC and local time, server, device, camera, snapshot, and event name or state.
 * Nothing here replaces the tokens with values.
 */
namespace CA.Core.Text
{
    public static class TriggerDataParameters
    {
        public static string TriggerType => "$(TriggerData.Type)";

        public static string SourceId => "$(TriggerData.SourceId)";

        public static string SourceName => "$(TriggerData.SourceName)";

        public static string TimeUtc => "$(TriggerData.TimeUtc)";

        public static string TimeLocal => "$(TriggerData.TimeLocal)";

        public static string ServerId => "$(TriggerData.ServerId)";

        public static string DeviceId => "$(TriggerData.DeviceId)";

        public static string CameraId => "$(TriggerData.CameraId)";

        public static string CameraSnapshot => "$(TriggerData.CameraSnapshot)";

        public static string EventName => "$(TriggerData.EventName)";

        public static string EventState => "$(TriggerData.EventState)";
    }
}
