/*
 * Declares telemetry settings with a change event, two anonymous-data sharing flags, and calls to
 * initialize, enable and disable them.
 */
using System;

namespace CA.Core.Telemetering;

public interface ITelemetryConfigurationService
{
    event EventHandler<TelemetrySettingsChangedEventArgs> TelemetrySettingsChanged;

    bool CanShareAnonymousData { get; }
    bool MayShareAnonymousData { get; }

    void InitializeSettings();
    void Enable();
    void Disable();
}
