/*
 * Writes each telemetry item as JSON to the debug log before passing it on unchanged. The
 * instrumentation key is replaced by "0" in both its dashed and dash-free forms, so neither form
 * appears in the log text.
 */
namespace CA.Core.Telemetry.Private
{
    using System.Text;

    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.Extensibility;
    using Microsoft.ApplicationInsights.Extensibility.Implementation;

    using Telvonex.Core.Logging;

    internal class TelemetryTracer : ITelemetryProcessor
    {
        private readonly ITelemetryProcessor next;
        private readonly ITrackContext context;

        public TelemetryTracer(ITelemetryProcessor next, ITrackContext context)
        {
            this.next = next;
            this.context = context;
        }

        public void Process(ITelemetry item)
        {
            byte[] json = JsonSerializer.Serialize(new[] { item }, false);
            
            string log = Encoding.UTF8.GetString(json);
            log = log.Replace(context.InstrumentationKey, "0");
            log = log.Replace(context.InstrumentationKey.Replace("-", string.Empty), "0");

            Log.Debug($"Telemetry: {item.GetType().Name}\n{log}");
            next.Process(item);
        }
    }
}
