// Stand-in for the outside Telvonex.Core.Threading TrySetOutcome extensions: pass the outcome of a task
// (result, fault or cancellation) on to a TaskCompletionSource, once that task has finished.
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public static class TaskCompletionSourceExtensions
    {
        /// <summary>Copies the outcome of <paramref name="task"/>, its result included, when it finishes.</summary>
        public static void TrySetOutcome<T>(this TaskCompletionSource<T> tcs, Task<T> task) =>
            TrySetOutcome(tcs, (Task)task);

        /// <summary>Copies the outcome of <paramref name="task"/> when it finishes; a task without a
        /// result of type T gives default(T).</summary>
        public static void TrySetOutcome<T>(this TaskCompletionSource<T> tcs, Task task)
        {
            task.ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        tcs.TrySetException(t.Exception.InnerExceptions);
                    }
                    else if (t.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                    }
                    else
                    {
                        tcs.TrySetResult(t is Task<T> typed ? typed.Result : default(T));
                    }
                },
                TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
