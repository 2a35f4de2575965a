// Stand-in for the outside Telvonex.Core.Threading.TaskThrottler: runs task functions with at most
// `limit` of them running at once; the others wait their turn in the order they came.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public class TaskThrottler
    {
        private readonly SemaphoreSlim slots;

        public TaskThrottler(int limit)
        {
            if (limit <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(limit));
            }

            slots = new SemaphoreSlim(limit, limit);
        }

        public Task Run(Func<Task> taskFunction) => Run(taskFunction, CancellationToken.None);

        /// <summary>A cancellation while waiting for a slot cancels the returned task; the function
        /// then never runs.</summary>
        public async Task Run(Func<Task> taskFunction, CancellationToken cancellationToken)
        {
            await slots.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await taskFunction().ConfigureAwait(false);
            }
            finally
            {
                slots.Release();
            }
        }
    }
}
