using CA.Core.Telemetering.Models;

namespace CA.Core.Diagnostics;

/// <summary>
/// Logs the resources the current process uses, at a set interval, and gives them as telemetry.
/// </summary>
public interface IResourceMonitor
{
    /// <summary>
    /// The time between two logs of resource usages.
    /// </summary>
    TimeSpan LogInterval { get; set; }

    /// <summary>
    /// With isWmiMonitoringDisabled true, Windows Management Instrumentation is not a monitoring source.
    /// </summary>
    void Start(bool isWmiMonitoringDisabled);

    void Stop();

    Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct);
}
