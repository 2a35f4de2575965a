namespace CA.Core.Components;

/// <summary>
/// An enum containing all commands that can be sent to Component commands during runtime.
/// </summary>
/// <remarks>
/// Since this enum is used for telemetry, make sure to only add new values.
/// </remarks>
public enum CommandType
{
    /// <summary>
    /// Numeric values go to telemetry, so never renumber or reuse them.
    /// </summary>
    Install = 0,
    Uninstall = 1,
    Start = 2,
    Stop = 3,
    GetStatus = 4,
    Backup = 5,
    GenerateConfigurationSheetContent = 6
}
