// Stand-in for the outside Telvonex.Core.Threading.AdaptablePoolOfThreadsTaskScheduler: a TaskScheduler
// over its own named background threads. A thread is added when a task is queued and none is idle (up
// to the maximum); a thread idle for a while ends, as long as more than the minimum remain.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public class AdaptablePoolOfThreadsTaskScheduler : TaskScheduler
    {
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

        [ThreadStatic]
        private static AdaptablePoolOfThreadsTaskScheduler runningOn;

        private readonly object syncRoot = new object();
        private readonly LinkedList<Task> queue = new LinkedList<Task>();
        private readonly int minThreadCount;
        private readonly int maxThreadCount;
        private readonly string name;
        private int threadCount;
        private int idleThreadCount;
        private int peakThreadCount;
        private int threadNumber;

        public AdaptablePoolOfThreadsTaskScheduler(int minThreadCount, int maxThreadCount, string name)
        {
            if (minThreadCount < 0 || maxThreadCount < 1 || minThreadCount > maxThreadCount)
            {
                throw new ArgumentOutOfRangeException(nameof(maxThreadCount));
            }

            this.minThreadCount = minThreadCount;
            this.maxThreadCount = maxThreadCount;
            this.name = name;
        }

        /// <summary>Gets the number of threads in the pool now.</summary>
        public int ThreadCount
        {
            get { lock (syncRoot) { return threadCount; } }
        }

        /// <summary>Gets the highest number of threads the pool has had at one time.</summary>
        public int PeakThreadCount
        {
            get { lock (syncRoot) { return peakThreadCount; } }
        }

        public override int MaximumConcurrencyLevel => maxThreadCount;

        protected override void QueueTask(Task task)
        {
            lock (syncRoot)
            {
                queue.AddLast(task);
                Monitor.Pulse(syncRoot);
                if (idleThreadCount >= queue.Count || threadCount >= maxThreadCount)
                {
                    return;
                }

                threadCount++;
                peakThreadCount = Math.Max(peakThreadCount, threadCount);
                threadNumber++;
            }

            new Thread(WorkerLoop) { IsBackground = true, Name = name + " #" + threadNumber }.Start();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (runningOn != this)
            {
                return false;
            }

            if (taskWasPreviouslyQueued && !TryDequeue(task))
            {
                return false;
            }

            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (syncRoot)
            {
                return queue.Remove(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (syncRoot)
            {
                return new List<Task>(queue);
            }
        }

        private void WorkerLoop()
        {
            runningOn = this;
            while (true)
            {
                Task task;
                lock (syncRoot)
                {
                    while (queue.Count == 0)
                    {
                        idleThreadCount++;
                        var signalled = Monitor.Wait(syncRoot, IdleTimeout);
                        idleThreadCount--;
                        if (!signalled && queue.Count == 0 && threadCount > minThreadCount)
                        {
                            threadCount--;
                            return;
                        }
                    }

                    task = queue.First.Value;
                    queue.RemoveFirst();
                }

                TryExecuteTask(task);
            }
        }
    }
}
