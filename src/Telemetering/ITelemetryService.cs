/*
 * Contract for a telemetry service driven by separate Start and Stop calls.
 */
namespace CA.Core.Telemetering
{
    public interface ITelemetryService
    {
        void Start();

        void Stop();
    }
}
