/*
 * Contract for sending system telemetry tagged with a session parse identifier.
 */
namespace CA.Core.Telemetring
{
    public interface ITelemetrySystemService
    {
        void SendSystemTelemetry(string sessionParseId);
    }
}
