/*
 * Contract for running a callback after a time span, taking either a synchronous action or a
 * task-returning function and optionally a cancellation token. The Delayed overloads return
 * nothing, so callers cannot await the callback, while the DelayedAsync overloads return a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Threading
{
    public interface IRun
    {
        void Delayed(
            TimeSpan timeSpan,
            Action scheduledFunction);

        void Delayed(
            TimeSpan timeSpan,
            Func<Task> scheduledFunction);

        void Delayed(
            TimeSpan timeSpan,
            CancellationToken ct,
            Action scheduledFunction);

        void Delayed(
            TimeSpan timeSpan,
            CancellationToken ct,
            Func<Task> scheduledFunction);

        Task DelayedAsync(
            TimeSpan timeSpan,
            Func<Task> scheduledFunction);

        Task DelayedAsync(
            TimeSpan timeSpan,
            CancellationToken ct,
            Func<Task> scheduledFunction);
    }
}
