/*
 * Declares one operation that sends feature toggles to telemetry for the given sessionParsedId.
 */
namespace CA.Core.Telemetering
{
	public interface ITelemetryFeatureToggleService
	{
		void SendFeatureTogglesToTelemetry(string sessionParsedId);
	}
}
