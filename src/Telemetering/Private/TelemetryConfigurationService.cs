using System;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.Telemetering.Private;

/// <summary>
/// Consent to share anonymous data, kept in the telemetry registry values. "May" is the stored
/// consent; "can" tells that the settings have been loaded and telemetry is set up to share.
/// </summary>
[SingleInstance]
internal sealed class TelemetryConfigurationService : ITelemetryConfigurationService
{
    private readonly ITelemetryRegistryIO telemetryRegistryIO;

    public TelemetryConfigurationService(ITelemetryRegistryIO telemetryRegistryIO)
    {
        this.telemetryRegistryIO = telemetryRegistryIO;
    }

    public event EventHandler<TelemetrySettingsChangedEventArgs> TelemetrySettingsChanged;

    public bool CanShareAnonymousData { get; private set; }

    public bool MayShareAnonymousData { get; private set; }

    public void InitializeSettings()
    {
        Update(telemetryRegistryIO.GetTelemetryEnabled(), true);
    }

    public void Enable()
    {
        telemetryRegistryIO.SetTelemetryEnabled(true);
        Update(telemetryRegistryIO.GetTelemetryEnabled(), CanShareAnonymousData);
    }

    public void Disable()
    {
        telemetryRegistryIO.SetTelemetryEnabled(false);
        Update(telemetryRegistryIO.GetTelemetryEnabled(), CanShareAnonymousData);
    }

    /// <summary>
    /// Raises TelemetrySettingsChanged only when a flag changes.
    /// </summary>
    private void Update(bool mayShareAnonymousData, bool canShareAnonymousData)
    {
        if (mayShareAnonymousData == MayShareAnonymousData && canShareAnonymousData == CanShareAnonymousData)
            return;

        MayShareAnonymousData = mayShareAnonymousData;
        CanShareAnonymousData = canShareAnonymousData;
        TelemetrySettingsChanged?.Invoke(this, new TelemetrySettingsChangedEventArgs(mayShareAnonymousData, canShareAnonymousData));
    }
}
