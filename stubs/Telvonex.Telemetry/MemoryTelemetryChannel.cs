// Stand-in for the outside telemetry transmission: an Application Insights channel that keeps every item
// it is given in memory (nothing goes to the network).
using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;

namespace Telvonex.Telemetry
{
    public class MemoryTelemetryChannel : ITelemetryChannel
    {
        private readonly List<ITelemetry> items = new List<ITelemetry>();
        private readonly List<ITelemetry> sent = new List<ITelemetry>();

        public bool? DeveloperMode { get; set; }

        public string EndpointAddress { get; set; }

        /// <summary>Items handed on by Flush, in order.</summary>
        public IReadOnlyList<ITelemetry> SentItems
        {
            get { lock (items) return sent.ToArray(); }
        }

        public void Send(ITelemetry item)
        {
            lock (items)
                items.Add(item);
        }

        public void Flush()
        {
            lock (items)
            {
                sent.AddRange(items);
                items.Clear();
            }
        }

        public void Dispose()
        {
        }
    }
}
