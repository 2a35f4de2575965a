// Stand-in for the outside Telvonex.Telemetry.IExtendedTelemetryProcessor: an Application Insights
// processor that the telemetry instance links into its chain through SetNext.
using Microsoft.ApplicationInsights.Extensibility;

namespace Telvonex.Telemetry
{
    public interface IExtendedTelemetryProcessor : ITelemetryProcessor
    {
        ITelemetryProcessor SetNext(ITelemetryProcessor next);
    }
}
