/*
 * Merges requests that arrive close together into one delayed batch call. The generic helper
 * collects distinct items and passes the whole list to BatchFunc. The plain helper only counts
 * triggers and calls BatchFunc once per burst. In both, the first request after an empty state
 * starts a background task that waits for Delay and then runs the batch, and later requests in
 * that window join the same batch. The file also holds a thread-safe set built on
 * ConcurrentDictionary.
 */
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Core.Threading.CrashOnFaulted;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.Collections
{
    public class BatchHelper<T> where T : class
    {
        public TimeSpan Delay { get; set; } = TimeSpan.FromMilliseconds(300);
        public Func<IReadOnlyList<T>, Task>? BatchFunc { get; set; }
        private readonly IList<T> pendingRequests = new List<T>();

        public void AddRequest(T data)
        {
            lock (pendingRequests)
            {
                // Duplicates are found by a linear search using the item's equality, so adding an
                // item that is already pending does nothing.
                if (pendingRequests.Contains(data))
                {
                    return;
                }

                pendingRequests.Add(data);

                // Only the step from an empty list to one item schedules a flush; items added
                // during the delay join that flush.
                if (pendingRequests.Count == 1)
                {
                    _ = Task.Run(ExecuteBatchAsync).CrashOnFaulted();
                }
            }
        }

        public void AddRequests(IEnumerable<T> datas)
        {
            lock (pendingRequests)
            {
                foreach (var data in datas)
                {
                    if (pendingRequests.Contains(data))
                    {
                        continue;
                    }

                    pendingRequests.Add(data);

                    if (pendingRequests.Count == 1)
                    {
                        _ = Task.Run(ExecuteBatchAsync).CrashOnFaulted();
                    }
                }
            }
        }

        public bool RemoveRequest(T data)
        {
            lock (pendingRequests)
            {
                return pendingRequests.Remove(data);
            }
        }

        public void Cancel()
        {
            lock (pendingRequests)
            {
                // Clearing does not stop a task that is already scheduled. That task later finds
                // the list empty and skips BatchFunc.
                pendingRequests.Clear();
            }
        }

        /// <summary>
        /// Can be called directly to flush at once, without waiting for Delay.
        /// </summary>
        public async Task BatchAllRemainingAsync()
        {
            try
            {
                IReadOnlyList<T> batchRequests;
                // The snapshot and the clear happen under the lock, but BatchFunc runs outside it,
                // so items added in the meantime start a new batch.
                lock (pendingRequests)
                {
                    batchRequests = pendingRequests.ToList();
                    pendingRequests.Clear();
                }

                if (batchRequests.Any())
                {
                    await BatchFunc!(batchRequests);
                }
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                // Non-fatal failures from BatchFunc are logged and swallowed, so callers awaiting
                // this method never see them.
                Log.Warn(ex);
            }
        }

        private async Task ExecuteBatchAsync()
        {
            await Task.Delay(Delay);
            await BatchAllRemainingAsync();
        }
    }

    public class BatchHelper
    {
        private readonly object batchLock = new();

        public TimeSpan Delay { get; set; } = TimeSpan.FromMilliseconds(300);
        public Func<Task>? BatchFunc { get; set; }
        private int pendingRequestCount = 0;

        public void AddRequest()
        {
            lock (batchLock)
            {
                pendingRequestCount++;

                // Only the first request of a burst starts the delayed task, so five quick calls
                // lead to one BatchFunc call.
                if (pendingRequestCount == 1)
                {
                    _ = LongRunningTask.Run(ExecuteBatchAsync)!.CrashOnFaulted();
                }
            }
        }

        private async Task ExecuteBatchAsync()
        {
            await Task.Delay(Delay);

            try
            {
                lock (batchLock)
                {
                    // The count is reset before BatchFunc runs, so requests that arrive during the
                    // call start a new cycle and a second call.
                    pendingRequestCount = 0;
                }

                await BatchFunc!();
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                Log.Warn(ex);
            }
        }
    }

    [ExcludeRegistration]
    public class ConcurrentSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// Only the keys matter; every value is null.
        /// </summary>
        private readonly ConcurrentDictionary<T, object?> items = new();
        public int Count => items.Count;

        public void Clear()
        {
            items.Clear();
        }

        public bool TryAdd(T item)
        {
            return items.TryAdd(item, null);
        }

        public bool TryRemove(T item)
        {
            return items.TryRemove(item, out _);
        }

        public bool Contains(T item)
        {
            return items.ContainsKey(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a copied list of the keys, so changes made during iteration are not seen.
            return items.Keys.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
