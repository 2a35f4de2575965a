/*
 * Throttles exception telemetry flagged as fatal, counting those items in the registry so the
 * limit holds across process restarts. Process passes every item through unless its IsFatal
 * property equals FatalTrue. For flagged items, OkToSendTelemetry reads the stored count and
 * window start, resets both once the window has passed, and refuses items beyond the limit. The
 * item that reaches the limit exactly is still sent, but it carries an overflow note.
 */
namespace CA.Core.Telemetry.Private
{
    using System;
    using System.Globalization;

    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.Extensibility;

    using Telvonex.Core.Logging;

    internal class TelemetryFatalExceptionLimiter : ITelemetryProcessor
    {
        /// <summary>
        /// Property key and values shared with Track, which tags each exception it reports;
        /// FatalTrue is the text of true and is compared by exact string equality.
        /// </summary>
        public static string IsFatal = "IsFatal";
        public static string FatalTrue = true.ToString();
        public static string FatalFalse = false.ToString();
        public static string FatalExceptionCountRegName = "FatalExceptionCount";
        public static string FatalExceptionDateRegName = "FatalExceptionDate";

        private readonly int messageLimit;
        private readonly TimeSpan messageTimeSpan;
        private readonly ITelemetryProcessor next;
        private readonly string regPath;

        public TelemetryFatalExceptionLimiter(ITelemetryProcessor next, string regPath, int messageLimit, TimeSpan messageTimeSpan)
        {
            this.next = next;
            this.regPath = regPath;
            this.messageLimit = messageLimit;
            this.messageTimeSpan = messageTimeSpan;
        }

        public void Process(ITelemetry item)
        {
            if (item.Context.Properties.ContainsKey(IsFatal) && item.Context.Properties[IsFatal] == FatalTrue)
            {
                if (!OkToSendTelemetry(item))
                {
                    return;
                }
            }

            next.Process(item);
        }

        private bool OkToSendTelemetry(ITelemetry item)
        {
            // The count is written as an integer by this class, so it is cast back directly; a
            // missing key or value yields 0.
            int fatalExceptionCount = (int)TelemetryRegistryWrapper.GetValue(regPath, FatalExceptionCountRegName, 0);
            DateTime fatalExceptionDate = GetFatalExceptionDate();
            DateTime now = DateTime.Now;

            // The window is fixed, not sliding: it starts at the first fatal item after the
            // previous window expired. With a limit of 5 and one hour, items 1 to 5 are sent, the
            // fifth with the overflow note, and later ones are dropped until an hour after that
            // start.
            if (now - fatalExceptionDate > messageTimeSpan)
            {
                fatalExceptionCount = 0;
                fatalExceptionDate = now;
                TelemetryRegistryWrapper.SetValue(regPath, FatalExceptionCountRegName, fatalExceptionCount);
                SetFatalExceptionDate(fatalExceptionDate);
            }

            if (fatalExceptionCount >= messageLimit)
            {
                return false;
            }

            fatalExceptionCount++;

            TelemetryRegistryWrapper.SetValue(regPath, FatalExceptionCountRegName, fatalExceptionCount);

            if (fatalExceptionCount == messageLimit)
            {
                SendTelemetryOverflowWarning(item);
            }

            return true;
        }

        private void SendTelemetryOverflowWarning(ITelemetry item)
        {
            string message = "Telemetry error: " + messageLimit + " fatal exceptions has been sent in less than " + messageTimeSpan;
            item.Context.Properties.Add("TelemetryException Overflow", message);
            Log.Warn(message);
        }

        private DateTime GetFatalExceptionDate()
        {
            // The start is stored as a round-trip "O" string; a missing or unparsable value
            // becomes DateTime.MinValue, which makes the next check reset the window.
            if (!DateTime.TryParseExact((string)TelemetryRegistryWrapper.GetValue(regPath, FatalExceptionDateRegName, DateTime.MinValue.ToString("O", CultureInfo.InvariantCulture)), "O", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fatalExceptionDate))
            {
                fatalExceptionDate = DateTime.MinValue;
            }

            return fatalExceptionDate;
        }

        private void SetFatalExceptionDate(DateTime dateTime)
        {
            TelemetryRegistryWrapper.SetValue(regPath, FatalExceptionDateRegName, (dateTime).ToString("O", CultureInfo.InvariantCulture));
        }
    }
}
