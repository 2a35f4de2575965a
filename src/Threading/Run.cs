/*
 * Schedules an action or an asynchronous function to run after a delay, optionally with a
 * cancellation token. The public static methods and the explicit IRun members share the same
 * private helpers. Delayed starts the work without returning anything and attaches CrashOnFaulted
 * to the task, while DelayedAsync hands the task back to the caller. The helper awaits Task.Delay
 * before calling the function, so the token affects only the waiting part.
 */
using Telvonex.Core.Threading.CrashOnFaulted;

namespace CA.Core.Threading
{
    /// <summary>
    /// Helper class for executing functions that does not need to be awaited. This wrapper will check for executions will exceptions and crash the application if they occur.
    /// </summary>
    public class Run: IRun
    {
        public static void Delayed(TimeSpan timeSpan, Action scheduledFunction)
        {
            RunDelayed(timeSpan, CancellationToken.None, scheduledFunction);
        }

        public static void Delayed(TimeSpan timeSpan, Func<Task> scheduledFunction)
        {
            RunDelayed(timeSpan, CancellationToken.None, scheduledFunction);
        }

        public static void Delayed(TimeSpan timeSpan, CancellationToken ct, Action scheduledFunction)
        {
            RunDelayed(timeSpan, ct, scheduledFunction);
        }

        public static void Delayed(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            RunDelayed(timeSpan, ct, scheduledFunction);
        }

        /// <summary>
        /// No CrashOnFaulted is attached here; the caller owns the returned task and any exception
        /// it carries.
        /// </summary>
        public static Task DelayedAsync(TimeSpan timeSpan, Func<Task> scheduledFunction)
        {
            return RunDelayedAsync(timeSpan, CancellationToken.None, scheduledFunction);
        }

        public static Task DelayedAsync(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            return RunDelayedAsync(timeSpan, ct, scheduledFunction);
        }

        // explicit interface implementation to be used in private scenarios only
        void IRun.Delayed(TimeSpan timeSpan, Action scheduledFunction)
        {
            RunDelayed(timeSpan, CancellationToken.None, scheduledFunction);
        }

        void IRun.Delayed(TimeSpan timeSpan, Func<Task> scheduledFunction)
        {
            RunDelayed(timeSpan, CancellationToken.None, scheduledFunction);
        }

        void IRun.Delayed(TimeSpan timeSpan, CancellationToken ct, Action scheduledFunction)
        {
            RunDelayed(timeSpan, ct, scheduledFunction);
        }

        void IRun.Delayed(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            RunDelayed(timeSpan, ct, scheduledFunction);
        }

        Task IRun.DelayedAsync(TimeSpan timeSpan, Func<Task> scheduledFunction)
        {
            return RunDelayedAsync(timeSpan, CancellationToken.None, scheduledFunction);
        }

        Task IRun.DelayedAsync(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            return RunDelayedAsync(timeSpan, ct, scheduledFunction);
        }

        private static void RunDelayed(TimeSpan timeSpan, CancellationToken ct, Action scheduledFunction)
        {
            // The task is not returned, so a failure in the function is observed only through
            // CrashOnFaulted.
            RunDelayedAsync(timeSpan, ct, scheduledFunction).CrashOnFaulted();
        }

        private static void RunDelayed(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            RunDelayedAsync(timeSpan, ct, scheduledFunction).CrashOnFaulted();
        }

        private static async Task RunDelayedAsync(TimeSpan timeSpan, CancellationToken ct, Action scheduledFunction)
        {
            // If the token is cancelled during the wait, Task.Delay throws TaskCanceledException
            // and the function is never called. A timeSpan of -1 ms waits forever, and any other
            // negative value faults the task with ArgumentOutOfRangeException.
            await Task.Delay(timeSpan, ct);
            scheduledFunction();
        }

        private static async Task RunDelayedAsync(TimeSpan timeSpan, CancellationToken ct, Func<Task> scheduledFunction)
        {
            await Task.Delay(timeSpan, ct);
            // Awaiting the function's task makes its exceptions fault this task instead of being
            // lost.
            await scheduledFunction();
        }
    }
}
