/*
 * Caps the overall rate of telemetry items with a ring buffer of send times, one slot per allowed
 * item. When the slot at the current index is older than the time span, the current time is stored
 * there and the index advances. The item is refused if the slot now pointed to is still recent,
 * meaning the limit was reached within the span. The first refused item after a slot frees up is
 * still passed on with a warning property, and later ones are dropped.
 */
namespace CA.Core.Telemetry.Private
{
    using System;

    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.Extensibility;

    using Telvonex.Core.Logging;

    internal class TelemetryLimiter : ITelemetryProcessor
    {
        private readonly int messageLimit;
        private readonly TimeSpan messageTimeSpan;
        private readonly DateTime[] limitBuffer;
        private readonly ITelemetryProcessor next;
        private bool warningSent;
        private int currentBufferId;

        public TelemetryLimiter(ITelemetryProcessor next, int messageLimit, TimeSpan messageTimeSpan)
        {
            this.next = next;
            this.messageLimit = messageLimit;
            this.messageTimeSpan = messageTimeSpan;
            limitBuffer = new DateTime[messageLimit];
        }

        public void Process(ITelemetry item)
        {
            if (!OkToSendTelemetry() && !SendTelemetryOverflowWarning(item))
            {
                return;
            }

            next.Process(item);
        }

        private bool OkToSendTelemetry()
        {
            // All slots start at DateTime.MinValue, so the first items fill slots freely. With 100
            // per minute, the 100th item within a minute wraps the index to slot 0, which is under
            // a minute old, so it is refused and becomes the warning item.
            if (DateTime.Now - limitBuffer[currentBufferId] > messageTimeSpan)
            {
                limitBuffer[currentBufferId] = DateTime.Now;
                currentBufferId = (currentBufferId + 1) % messageLimit;
                warningSent = false;

                // If message has been sent less than TimeSpan, stop at once to avoid flooding
                if (DateTime.Now - limitBuffer[currentBufferId] < messageTimeSpan)
                {
                    return false;
                }
                
                return true;
            }
            
            return false;
        }
        
        private bool SendTelemetryOverflowWarning(ITelemetry item)
        {
            if (!warningSent)
            {
                string message = "Telemetry error: " + messageLimit + " events has been sent during " + (DateTime.Now - limitBuffer[currentBufferId]) + " (Limit: " + messageLimit + " events in " + messageTimeSpan + ")";
                item.Context.Properties.Add("TelemetryEvent Overflow", message);
                Log.Warn(message);
                warningSent = true;
                return true;
            }
            
            return false;
        }
    }
}
