/*
 * Runs one job once a day at a set local time on its own job processor, driven by a one-shot timer
 * that re-arms itself after each tick. Activate may be called only once; it starts the processor
 * and arms the first wait. That wait becomes exactly 15 minutes when the target is nearer than
 * that, when launchSoonOnActivate is set, or when frequent development jobs are enabled. Each tick
 * enqueues the job, computes the next local target and re-arms the timer. Dispose or Deactivate
 * stop the timer, and the processor too if it was activated; after that, Activate throws
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using Telvonex.Core.Logging;
using CA.Core.FeatureToggling;
using CA.Core.Time;

namespace CA.Core.Threading.JobProcessing
{
    public class DailyJobScheduler : IDailyJobScheduler
    {
        private const double StartupDelayMinutes = 15;

        /// <summary>
        /// A -1 ms period disables periodic signalling, so each Change call fires the timer just
        /// once.
        /// </summary>
        private static readonly TimeSpan InfiniteDelay = TimeSpan.FromMilliseconds(-1);

        private readonly ITimeSource timeSource;
        private readonly IJobProcessor jobProcessor;
        private readonly Job job;
        private readonly TimeSpan executionTime;
        private readonly Timer jobTimer;
        private readonly bool launchSoonOnActivate;

        private bool isDisposed;
        private bool isActivated;

        public DailyJobScheduler(Job job, TimeSpan executionTime, bool launchSoonOnActivate)
            : this(new TimeSource(), prio => new JobProcessor(1, prio), ThreadPriority.Normal, job, executionTime, launchSoonOnActivate)
        {
        }

        public DailyJobScheduler(ITimeSource timeSource, Func<ThreadPriority, IJobProcessor> jobProcessorProvider,
            ThreadPriority threadPriority, Job job, TimeSpan executionTime, bool launchSoonOnActivate)
        {
            this.timeSource = timeSource;
            this.job = job;
            this.executionTime = executionTime;
            this.launchSoonOnActivate = launchSoonOnActivate;

            this.jobProcessor = jobProcessorProvider(threadPriority);
            // The timer is created with infinite due time and period, so it stays silent until
            // Activate sets a due time.
            this.jobTimer = new Timer(DailyJobSchedulerTimerCallback, this, Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Activate()
        {
            ThrowIfDisposed();

            if (isActivated)
            {
                throw new InvalidOperationException("This instance has already been activated.");
            }

            jobProcessor.Start();

            TimeSpan dueTime = this.GetWaitingTime();
            Log.Debug("Next scheduled job execution: {0:yyyy-MM-dd HH:mm} (local time)", timeSource.Now.Add(dueTime));
            this.jobTimer.Change(dueTime, InfiniteDelay);

            isActivated = true;
        }

        public void Deactivate()
        {
            Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    Log.Debug("Disposing");
                    jobTimer.Dispose();
                    // The processor is stopped only if Activate started it.
                    if (isActivated)
                    {
                        jobProcessor.Stop();
                    }
                }

                isDisposed = true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        private void DailyJobSchedulerTimerCallback(object o)
        {
            if (isDisposed)
            {
                return;
            }

            // The job is enqueued before the next time is computed, so a long job does not delay
            // re-arming; the processor runs it on its own thread.
            this.jobProcessor.Enqueue(this.job);

            DateTime now = timeSource.Now;
            // The next target starts from today's local midnight and adds one day plus
            // executionTime's hour and minute; its days and seconds are ignored. For example, a
            // tick at 02:00:05 on the 10th with executionTime 02:00 targets 02:00 on the 11th.
            DateTime nextExecution = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Local);
            if (DevelopmentFeatures.EnableFrequentDailyJobs)
            {
                nextExecution = now.AddHours(1);
            }
            else
            {
                nextExecution = nextExecution.AddDays(1);
                nextExecution = nextExecution.AddHours(this.executionTime.Hours);
                nextExecution = nextExecution.AddMinutes(this.executionTime.Minutes);
            }

            TimeSpan dueTime = GetDueTime(nextExecution);
            Log.Debug("Next scheduled job execution: {0:yyyy-MM-dd HH:mm} (local time)", nextExecution);

            try
            {
                jobTimer.Change(dueTime, InfiniteDelay);
            }
            catch (ObjectDisposedException)
            {
                // Deactivated concurrently on another thread; nothing left to re-arm.
            }
        }

        private TimeSpan GetDueTime(DateTime nextExecution)
        {
            // Converting the local target to UTC before subtracting UtcNow measures the real
            // elapsed time, so the delay stays right across daylight-saving changes.
            return nextExecution.ToUniversalTime().Subtract(timeSource.UtcNow);
        }

        private TimeSpan GetWaitingTime()
        {
            DateTime now = timeSource.Now;

            var todaysExecutionTime = new DateTime(now.Year, now.Month, now.Day, executionTime.Hours, executionTime.Minutes, second: 0, DateTimeKind.Local);

            //If we are already passed todays execution time
            TimeSpan dueTime = now <= todaysExecutionTime ? GetDueTime(todaysExecutionTime) : GetDueTime(todaysExecutionTime.AddDays(1));

            TimeSpan startup = TimeSpan.FromMinutes(StartupDelayMinutes);
            // The wait is raised to 15 minutes when shorter: now 01:50 with a target of 02:00
            // gives 15 minutes rather than 10, so the first run falls at 02:05.
            if (dueTime < startup || this.launchSoonOnActivate || DevelopmentFeatures.EnableFrequentDailyJobs)
            {
                return startup;
            }
            else
            {
                return dueTime;
            }
        }
    }
}
