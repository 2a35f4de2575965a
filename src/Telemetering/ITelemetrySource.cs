/*
 * Exposes whether to send before closing, and a cancellable async fetch that yields
 * TelemetryRecord items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CA.Core.Telemetering.Models;

namespace CA.Core.Telemetering;

/// <summary>
/// Holds all available telemetry.
/// </summary>
public interface ITelemetrySource
{
    public bool SendTelemetryBeforeClosing { get; }
    public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(System.Threading.CancellationToken ct);
}
