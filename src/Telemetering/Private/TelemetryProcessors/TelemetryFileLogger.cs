using Telvonex.Core.Logging;
using CA.Core.Text;
using Telvonex.Telemetry;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using System;
using System.Text;

namespace CA.Core.Telemetering.Private.TelemetryProcessors
{
    /// <summary>
    /// Telemetry processor used for logging all telemetry to file.
    /// </summary>
    internal class TelemetryFileLogger : IExtendedTelemetryProcessor
    {
        /// <summary>
        /// The key being masked comes from this context.
        /// </summary>
        private readonly ITelemetryContext context;
        private ITelemetryProcessor nextProcessor;

        public TelemetryFileLogger(ITelemetryContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Process telemetry item.
        /// </summary>
        /// <param name="item">Telemetry item.</param>
        public void Process(ITelemetry item)
        {
            // Serialisation happens inside the lambda, so its cost applies only when trace logging
            // asks for the message.
            Log.Trace(() =>
            { 
                var telemetryBytes = JsonSerializer.Serialize(new[] { item }, compress: false);
                string data = Encoding.UTF8.GetString(telemetryBytes);
                // The key is masked in both its hyphenated form and its bare 32-character form,
                // because either form may appear in the serialised payload.
                data = data.Replace(context.InstrumentationKey, "0", StringComparison.Ordinal);
                data = data.Replace(context.InstrumentationKey.Replace("-", "", StringComparison.Ordinal), "0", StringComparison.Ordinal);

                return Txt.I($"{item.GetType().Name} {data}");
            });

            // The item is always forwarded after logging. SetNext must have been called first, or
            // this line throws.
            nextProcessor.Process(item);
        }

        /// <summary>
        /// Sets the next <see cref="ITelemetryProcessor"/> in the processor pipe.
        /// </summary>
        /// <param name="next">Reference to the next processor.</param>
        /// <returns>Self for chaining.</returns>
        public ITelemetryProcessor SetNext(ITelemetryProcessor next)
        {
            nextProcessor = next;
            return this;
        }
    } // End of class TelemetryFileLogger
} // End of namespace CA.Core.Telemetering.Private.TelemetryProcessors
