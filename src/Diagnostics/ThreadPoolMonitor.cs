using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using Microsoft.Win32;

using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

using CA.Core.Lifecycle;

namespace CA.Core.Diagnostics
{
    /// <summary>
    /// Measures how late a one-shot thread pool timer fires, as a sign of thread pool starvation.
    /// </summary>
    [SingleInstance]
    public class ThreadPoolMonitor : IDisposable, IStartableService, IStoppableService
    {
        private static readonly int Interval = 1000;
        private static readonly int TimeoutError = 5000;
        private static readonly int TimeoutWarn = 1000;

        private Timer timer;
        private Stopwatch timerStopWatch;
        private bool suspended;
        private static DateTime loggedTime;
        private bool disposed;

        ~ThreadPoolMonitor()
        {
            Dispose(false);
        }

        public void Start()
        {
            // Debug builds under a debugger skip monitoring, because breakpoints would otherwise
            // be reported as timer delays.
            if (Build.IsDebug && Debugger.IsAttached)
            {
                return;
            }

            Log.Debug(MakeThreadLogString());

            timerStopWatch = new Stopwatch();
            // One-shot timer. The callback re-arms it, so callbacks never overlap, and each delay
            // is measured from the end of the previous callback.
            timer = new Timer(TimerCallback, null, Interval, -1);
            timerStopWatch.Start();
            SystemEvents.PowerModeChanged += PowerModeChanged;
        }

        public void Stop()
        {
            Dispose();
        }

        public void Suspend()
        {
            PowerModeChanged(this, new PowerModeChangedEventArgs(PowerModes.Suspend));
        }

        public void Resume()
        {
            PowerModeChanged(this, new PowerModeChangedEventArgs(PowerModes.Resume));
        }

        /// <summary>
        /// Also updates loggedTime, which throttles the periodic debug snapshot to once a minute.
        /// </summary>
        public static string MakeThreadLogString()
        {
            loggedTime = DateTime.UtcNow;

            ThreadPool.GetAvailableThreads(out int workerThreads, out int completionPortThreads);

            return string.Format(CultureInfo.InvariantCulture, "Thread pool available threads: worker: {0}, async: {1}", workerThreads, completionPortThreads);
        }

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    Log.Debug("Disposing");

                    // Dispose managed resources.
                    if (this.timer != null)
                    {
                        this.timer.Dispose();
                        this.timer = null;
                    }

                    SystemEvents.PowerModeChanged -= PowerModeChanged;
                }
            }
            disposed = true;
        }

        private void PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    Log.Debug("PowerModeChanged - Suspend");

                    // Stops the timer and stopwatch so sleep time is not reported as a thread pool
                    // delay.
                    timer?.Change(-1, -1);
                    timerStopWatch?.Stop();
                    suspended = true;

                    break;
                // Resume only re-arms when Start created a timer and it has not been disposed.
                // Otherwise it would revive a stopped monitor.
                case PowerModes.Resume when this.timer != null:
                    Log.Debug("PowerModeChanged - Resume");

                    timerStopWatch.Reset();
                    timer.Change(Interval, -1);
                    timerStopWatch.Start();
                    suspended = false;

                    break;
            }
        }

        private void TimerCallback(object obj)
        {
            try
            {
                // Stops the stopwatch first so the measured time excludes the check itself.
                timerStopWatch.Stop();

                VerifyTimerInterval();
            }
            finally
            {
                timerStopWatch.Reset();
                // Re-arming happens in finally so a failed check does not stop monitoring. A timer
                // that Stop disposed meanwhile stays stopped.
                try
                {
                    timer?.Change(Interval, -1);
                }
                catch (ObjectDisposedException)
                {
                }

                timerStopWatch.Start();
            }
        }

        private void VerifyTimerInterval()
        {
            if (suspended)
            {
                return;
            }

            // Lateness beyond the 1000 ms interval. For example, 7200 ms elapsed gives 6200, which
            // is logged as an error (over 5000). 2500 ms elapsed gives 1500, which is logged as a
            // warning.
            long time = timerStopWatch.ElapsedMilliseconds - Interval;
            if (time > TimeoutError)
            {
                Log.Error(MakeLogString(time));
            }
            else if (time > TimeoutWarn)
            {
                Log.Warn(MakeLogString(time));
            }
            else if (DateTime.UtcNow.Subtract(loggedTime).TotalSeconds > 60)
            {
                Log.Debug(MakeThreadLogString());
            }
        }

        private static string MakeLogString(long time)
        {
            return string.Format(CultureInfo.InvariantCulture, "Detected that application timers exceeded scheduled time with {0} ms, {1}", time, MakeThreadLogString());
        }
    }
}
