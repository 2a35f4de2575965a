/*
 * Contract exposing a read-only TrackId string for telemetry context.
 */
namespace CA.Core.Telemetring
{
    public interface ITelemetryContextSpy
    {
        string TrackId { get; }
    }
}
