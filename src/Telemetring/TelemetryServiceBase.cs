using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace CA.Core.Telemetring
{
    /// <summary>
    /// Wrapper for implementing anonymous telemetry
    /// </summary>
    public abstract class TelemetryServiceBase : ITelemetryService
    {
        private readonly TimeSpan beforeStartInterval = TimeSpan.FromMinutes(5);
        private readonly TimeSpan inbetweenInterval = TimeSpan.FromMinutes(2);
        private readonly TimeSpan longInterval = TimeSpan.FromHours(24);
        private CancellationTokenSource cts;
        private bool isStarted;

        /// <summary>
        /// Send telemetry under here
        /// </summary>
        /// <param name="ct">Task cancellation token</param>
        /// <returns>Task object</returns>
        public abstract Task CallTelemetryMethodsAsync(CancellationToken ct);
        /// <summary>
        /// Starts periodically sending telemetry task.
        /// </summary>
        public void Start()
        {
            if (isStarted)
            {
                Log.Error("Service already started.");
                throw new InvalidOperationException("Service already started.");
            }

            cts = new CancellationTokenSource();
            // Fire and forget; Stop, or the task when a send fails, resets isStarted.
            SendTelemetrySystemSetupPeriodicallyAsync(cts).FailOnFaulted();
            isStarted = true;
        }

        /// <summary>
        /// Stops periodically sending telemetry task.
        /// </summary>
        public void Stop()
        {
            // Throws if Start was never called, and may hit a disposed source once the loop has
            // finished.
            cts.Cancel();
            // The cancelled task ends later, so a Start right after this one begins a new task.
            isStarted = false;
        }

        protected async Task ShortDelayAsync(CancellationToken ct)
        {
            await Task.Delay(inbetweenInterval, ct);
        }

        private async Task SendTelemetrySystemSetupPeriodicallyAsync(CancellationTokenSource source)
        {
            var ct = source.Token;
            try
            {
                // Initial wait keeps sending out of application startup; cancellation here skips
                // the inner loop and lands in the outer catch.
                await Task.Delay(beforeStartInterval, ct);
                while (true)
                {
                    try
                    {
                        await CallTelemetryMethodsAsync(ct);
                        // Sends once per 24 hours after each completed run.
                        await Task.Delay(longInterval, ct);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }

                source.Dispose();
                // A Start after the Stop has put its own source there already.
                Interlocked.CompareExchange(ref cts, null, source);
            }
            catch (Exception e)
            {
                Log.Warn("Anonymous system setup failed");
                // Flushed and limit bypassed so the failure is reported even when the limiter is
                // full.
                Telemetry.Exception(TelemetryCategory.Telemetry, e, flush: true, limitBypass: true);
            }
            finally
            {
                // Resets on every exit path so Start can be called again, unless a Start after the
                // Stop owns the flag by now.
                if (cts == null || cts == source)
                {
                    isStarted = false;
                }
            }
        }
    }
}
