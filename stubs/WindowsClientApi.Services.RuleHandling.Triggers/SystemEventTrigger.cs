// Stand-in for the outside WindowsClientApi.Services.RuleHandling.Triggers.SystemEventTrigger: the system events a rule can be triggered by; a log entry carries one as its integer value (the members CA.Core names).
namespace WindowsClientApi.Services.RuleHandling.Triggers
{
    public enum SystemEventTrigger
    {
        RecordingServerLostConnection,
        RecordingServerDiskFull,
        RecordingServerRecordingError,
        RecordingServerRecordingAudioError,
        RecordingServerCombinedSystemErrors,
        RecordingServerDiskAccessDenied,
    }
}
