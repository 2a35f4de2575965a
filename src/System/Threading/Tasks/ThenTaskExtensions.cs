using System.Diagnostics.CodeAnalysis;

namespace System.Threading.Tasks
{
    /// <summary>
    /// The single-task form of <see cref="ThenTasksExtensions.ThenAll{TResult}(Collections.Generic.IEnumerable{Task}, Func{TResult}, TaskScheduler)"/>.
    /// </summary>
    [SuppressMessage("Telvonex.StyleCop.CodeRules", "AX1004:MethodsReturningTasksShouldHaveAsyncSuffix",
        Justification = "Methods are named after framework methods.")]
    public static class ThenTaskExtensions
    {
        /// <summary>
        /// Runs next once the task has succeeded. If the task faulted, next is skipped and the
        /// returned task faults; if it was cancelled, the returned task is cancelled.
        /// </summary>
        public static Task<TResult> Then<TResult>(this Task previousTask, Func<TResult> next, TaskScheduler scheduler = null)
        {
            return new[] { previousTask }.ThenAll(next, scheduler);
        }
    }
}
