/*
 * Enumerations that classify telemetry: TelemetryCategory names the area an entity belongs to,
 * such as UI for AddViewFrame, and PageCategory lists navigation and window actions.
 */
using CA.Core.Telemetring.Models;

namespace CA.Core.Telemetring
{
    /// <summary>
    /// Values are implicit, from UI = 0 to SetConfiguration = 24, so inserting a member shifts
    /// every later value.
    /// </summary>
    public enum TelemetryCategory
    {
        UI,
        Program,
        Network,
        Telemetry,
        UnhandledException,
        SessionIdentity,
        Certificate,
        Language,
        User,
        Plugin,
        Help,
        Device,
        Streaming,
        Database,
        Firmware,
        ResourceMonitor,
        InstallationVerifier,
        SecureRemoteAccess,
        System,
        Feedback,
        Export,
        DeviceSettings,
        AssignIPAddress,
        DeviceWarranty,
        SetConfiguration
    }

    public enum PageCategory
    {
        TabNavigation,
        MenuItemSelection,
        CommandExecuted,
        WindowClosed
    }
}
