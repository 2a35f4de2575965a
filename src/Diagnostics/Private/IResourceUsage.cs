using System.Diagnostics;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private;

/// <summary>
/// One kind of resource the resource monitor logs and reports (CPU, disks, memory, handles, ...).
/// </summary>
internal interface IResourceUsage
{
    void Initialize(int processId, bool isWmiMonitoringDisabled);

    /// <summary>
    /// Null when this usage adds no telemetry properties.
    /// </summary>
    TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled);

    void LogResourceValues(Process process, bool isWmiMonitoringDisabled);
}
