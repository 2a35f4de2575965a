// Stand-in for the outside Telvonex.Telemetry telemetry instance that the host registers: sends events and
// exceptions through an Application Insights TelemetryClient, with the context's processors in the chain,
// to a MemoryTelemetryChannel. The context's message limiter drops what exceeds the limit unless bypassed.
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Telvonex.Telemetry
{
    public class TelemetryInstance : ITelemetryInstance
    {
        private readonly ITelemetryContext context;
        private readonly TelemetryClient client;
        private readonly Queue<DateTime> sentTimes = new Queue<DateTime>();

        public TelemetryInstance(ITelemetryContext context)
        {
            this.context = context;
            var configuration = new TelemetryConfiguration { InstrumentationKey = context.InstrumentationKey, TelemetryChannel = Channel };
            var chain = configuration.DefaultTelemetrySink.TelemetryProcessorChainBuilder;
            foreach (var processor in context.GetCustomExtendedTelemetryProcessor())
                chain.Use(next => processor.SetNext(next));
            chain.Build();

            client = new TelemetryClient(configuration);
            client.Context.User.Id = context.TrackId;
            client.Context.User.UserAgent = context.UserAgent;
            client.Context.Device.OperatingSystem = context.OperatingSystem;
            client.Context.Component.Version = context.ProgramVersion;
            foreach (var property in context.CustomProperties)
                client.Context.GlobalProperties[property.Key] = property.Value;
        }

        /// <summary>Where the items go (kept in memory).</summary>
        public MemoryTelemetryChannel Channel { get; } = new MemoryTelemetryChannel();

        public void Event(string category, string name, IDictionary<string, string> properties, bool limitBypass, bool feedbackBypass = false)
        {
            if (!MaySend(limitBypass))
                return;

            var telemetry = new EventTelemetry(name);
            Fill(telemetry.Properties, category, properties);
            client.TrackEvent(telemetry);
        }

        public void Exception(string category, Exception exception, bool isFatal, IDictionary<string, string> properties, bool limitBypass)
        {
            if (!MaySend(limitBypass))
                return;

            var telemetry = new ExceptionTelemetry(exception) { SeverityLevel = isFatal ? SeverityLevel.Critical : SeverityLevel.Error };
            Fill(telemetry.Properties, category, properties);
            client.TrackException(telemetry);
        }

        public void Flush() => client.Flush();

        private static void Fill(IDictionary<string, string> target, string category, IDictionary<string, string> properties)
        {
            target["Category"] = category;
            foreach (var property in properties)
                target[property.Key] = property.Value;
        }

        private bool MaySend(bool limitBypass)
        {
            if (limitBypass || !context.MessageLimiterActive)
                return true;

            lock (sentTimes)
            {
                var now = DateTime.UtcNow;
                while (sentTimes.Count > 0 && now - sentTimes.Peek() >= context.MessageLimiterOvertimeSpan)
                    sentTimes.Dequeue();
                if (sentTimes.Count >= context.MessageLimiterMaxMessages)
                    return false;

                sentTimes.Enqueue(now);
                return true;
            }
        }
    }
}
