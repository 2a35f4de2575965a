/*
 * Logs a debug line from a thread-pool timer, first one second after Start and then once per
 * configured interval, until Stop disables the timer or Dispose frees it.
 */
using System;
using System.Threading;

using Telvonex.Core.Logging;

using CA.Core.Lifecycle;

namespace CA.Core.Diagnostics
{
    public class TimeMonitor : IDisposable, IStartableService, IStoppableService
    {
        private readonly TimeSpan interval;
        private readonly Timer timer;

        public TimeMonitor(TimeSpan interval)
        {
            this.interval = interval;
            // The timer is created disarmed and with no state, so nothing fires until Start sets
            // its due time and period.
            this.timer = new Timer(TimerCallbackMethod);
        }

        public void Start()
        {
            Log.Debug("Start");

            this.timer.Change(TimeSpan.FromSeconds(1), this.interval);
        }

        public void Stop()
        {
            Log.Debug("Stop");

            // Passing -1 for both values disables the timer without disposing it, so a later Start
            // can re-arm it.
            this.timer.Change(-1, -1);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.timer.Dispose();
            }
        }

        private static void TimerCallbackMethod(object state)
        {
            Log.Debug("Timer callback");
        }
    }
}
