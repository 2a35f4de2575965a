/*
 * A telemetry processor that writes each item to the trace log as JSON, with the instrumentation
 * key masked, and then passes the same item to the processor given to SetNext. The serialization
 * and masking run inside the delegate handed to Log.Trace, so they run only when Log.Trace invokes
 * it. Forwarding happens after the trace call.
 */
using System;
using System.Text;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Telvonex.Telemetry;
using CA.Core.Text;
using Telvonex.Core.Logging;

namespace CA.Core.Telemetring.Private.TelemetryProcessors
{
  internal class TelemetryFileLogger : IExtendedTelemetryProcessor
  {
    private readonly ITelemetryContext context;
    private ITelemetryProcessor nextProcessor;

    public TelemetryFileLogger(ITelemetryContext context)
    {
      this.context = context;
    }

    public void Process(ITelemetry item)
    {
      Log.Trace(() =>
      {
        // The item is wrapped in a one-element array before it is serialized, so the logged JSON
        // is an array holding that single item.
        var telemetryBytes = JsonSerializer.Serialize(new[] { item }, false);
        var telemetryJson = Encoding.UTF8.GetString(telemetryBytes);

        // The key is replaced first in its dashed form and then with its dashes removed, so either
        // spelling in the JSON becomes "0".
        telemetryJson = telemetryJson.Replace(context.InstrumentationKey, "0");
        telemetryJson = telemetryJson.Replace(context.InstrumentationKey.Replace("-", ""), "0");

        return Txt.I($"{item.GetType().Name} {telemetryJson}");
      });

      // SetNext must be called before Process; otherwise nextProcessor is null and this line throws.
      this.nextProcessor.Process(item);
    }

    public ITelemetryProcessor SetNext(ITelemetryProcessor next)
    {
      this.nextProcessor = next;
      // Returns this processor, not the next one.
      return this;
    }
  }
}
