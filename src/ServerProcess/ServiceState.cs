namespace CA.Core.ServerProcess;

/// <summary>
/// State of a Windows service; Unknown when the service is not installed.
/// </summary>
public enum ServiceState
{
    Unknown,
    Stopped,
    StartPending,
    StopPending,
    Running,
    ContinuePending,
    PausePending,
    Paused,
}
