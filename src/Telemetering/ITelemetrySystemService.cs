/*
 * Declares one operation that sends system telemetry for the given sessionParseId.
 */
namespace CA.Core.Telemetering
{
	public interface ITelemetrySystemService
	{
		void SendSystemTelemetry(string sessionParseId);
	}
}
