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
  /// <summary>
  /// A processor-chain link that traces each telemetry item as JSON, then forwards it unchanged.
  /// </summary>
  internal class TelemetryFileLogger : IExtendedTelemetryProcessor
  {
    private readonly ITelemetryContext context;
    private ITelemetryProcessor nextProcess;

    public TelemetryFileLogger(ITelemetryContext context)
    {
      this.context = context;
    }

    public void Process(ITelemetry item)
    {
      // The lambda only runs when trace logging is enabled, so serialization costs nothing
      // otherwise.
      Log.Trace(() =>
      {
        var bs = JsonSerializer.Serialize(new[] { item }, false);
        var ss = Encoding.UTF8.GetString(bs);

        // The instrumentation key is masked both with and without dashes, because either form may
        // appear in the serialized payload.
        ss = ss.Replace(context.InstrumentationKey, "0");
        ss = ss.Replace(context.InstrumentationKey.Replace("-", ""), "0");

        return Txt.I($"{item.GetType().Name} {ss}");
      });

      // SetNext must be called before Process; otherwise nextProcess is null and this line throws.
      this.nextProcess.Process(item);
    }

    public ITelemetryProcessor SetNext(ITelemetryProcessor next)
    {
      this.nextProcess = next;
      return this;
    }
  }
}
