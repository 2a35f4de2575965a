/*
 * Runs task-producing functions through a throttler, with an optional cancellation token, and
 * returns a Task to await.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Threading
{
    public interface ISequenceTaskThrottler
    {
        Task RunAsync(Func<Task> taskFunction);

        Task RunAsync(Func<Task> taskFunction, CancellationToken cancellationToken);
    }
}
