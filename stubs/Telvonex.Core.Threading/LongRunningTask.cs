// Stand-in for the outside Telvonex.Core.Threading.LongRunningTask: starts work on a dedicated thread
// (TaskCreationOptions.LongRunning) and counts the tasks running now and at the peak.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public static class LongRunningTask
    {
        private static int currentTaskCount;
        private static int peakTaskCount;

        public static Task Run(Action action) =>
            Track(() => Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default));

        public static Task<T> Run<T>(Func<T> function) =>
            Track(() => Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default));

        public static Task Run(Func<Task> function) => Run(function, CancellationToken.None);

        /// <summary>The returned task ends when the task that <paramref name="function"/> gives ends.</summary>
        public static Task Run(Func<Task> function, CancellationToken ct) =>
            Track(() => Task.Factory.StartNew(function, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap());

        /// <summary>Gives the number of long-running tasks not yet finished, and the highest number seen.</summary>
        public static void GetTaskCounters(out int current, out int peak)
        {
            current = Volatile.Read(ref currentTaskCount);
            peak = Volatile.Read(ref peakTaskCount);
        }

        private static TTask Track<TTask>(Func<TTask> start)
            where TTask : Task
        {
            var count = Interlocked.Increment(ref currentTaskCount);
            int peak;
            while (count > (peak = Volatile.Read(ref peakTaskCount))
                   && Interlocked.CompareExchange(ref peakTaskCount, count, peak) != peak)
            {
            }

            TTask task;
            try
            {
                task = start();
            }
            catch
            {
                Interlocked.Decrement(ref currentTaskCount);
                throw;
            }

            task.ContinueWith(_ => Interlocked.Decrement(ref currentTaskCount), TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
    }
}
