/*
 * Chains work to run after a set of tasks finish. Each ThenAll overload adapts its callback to one
 * shape, a function from the result array to a Task<TResult>, and passes it to ThenAllImpl.
 * Overloads that take plain Task sequences first wrap each task as a Task<object> through
 * ObjectTypedTasksFromTasks, which gets its result from GetTaskResult. ThenAllImpl waits for all
 * inputs and then does one of three things: faults with every collected exception, cancels, or
 * runs the callback on the results and completes its own TaskCompletionSource from what the
 * callback returns. Then is the single-task form, built on ThenAll.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

// ReSharper disable once CheckNamespace
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    [SuppressMessage("Telvonex.StyleCop.CodeRules", "AX1004:MethodsReturningTasksShouldHaveAsyncSuffix", 
        Justification = "Methods are named after framework methods.")]
    public static class ThenTasksExtensions
    {
        /// <summary>
        /// Shared, already-completed task with a null result. The Action overloads return it after
        /// running next, so their result completes as soon as next returns, carrying null as an
        /// object result.
        /// </summary>
        private static readonly Task<object> CompletedTask = TaskBuilder.FromResult<object>(null);
        
        public static Task ThenAll(this IEnumerable<Task> previousTasks, Action next, TaskScheduler scheduler = null)
        {
            // Wrapping is deferred: the Select inside does no work until ThenAllImpl calls ToArray
            // on the sequence.
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, _ =>
            {
                next();
                return CompletedTask;
            }, scheduler);
        }

        public static Task ThenAll<T>(this IEnumerable<Task<T>> previousTasks, Action next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, _ =>
            {
                next();
                return CompletedTask;
            }, scheduler);
        }

        public static Task ThenAll(this IEnumerable<Task> previousTasks, Action<object[]> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, r =>
            {
                next(r);
                return CompletedTask;
            }, scheduler);
        }

        public static Task ThenAll<T>(this IEnumerable<Task<T>> previousTasks, Action<T[]> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, r =>
            {
                next(r);
                return CompletedTask;
            }, scheduler);
        }

        public static Task ThenAll(this IEnumerable<Task> previousTasks, Func<Task> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, _ => next().TypedTaskFromTask(), scheduler);
        }

        public static Task ThenAll<T>(this IEnumerable<Task<T>> previousTasks, Func<Task> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, _ => next().TypedTaskFromTask(), scheduler);
        }

        public static Task ThenAll(this IEnumerable<Task> previousTasks, Func<object[], Task> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, r => next(r).TypedTaskFromTask(), scheduler);
        }

        public static Task ThenAll<T>(this IEnumerable<Task<T>> previousTasks, Func<T[], Task> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, r => next(r).TypedTaskFromTask(), scheduler);
        }

        public static Task<TResult> ThenAll<TResult>(this IEnumerable<Task> previousTasks, Func<TResult> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, _ => TaskBuilder.FromResult(next()), scheduler);
        }

        public static Task<TResult> ThenAll<T, TResult>(this IEnumerable<Task<T>> previousTasks, Func<TResult> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, _ => TaskBuilder.FromResult(next()), scheduler);
        }

        public static Task<TResult> ThenAll<TResult>(this IEnumerable<Task> previousTasks, Func<Task<TResult>> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, _ => next(), scheduler);
        }

        public static Task<TResult> ThenAll<T, TResult>(this IEnumerable<Task<T>> previousTasks, Func<Task<TResult>> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, _ => next(), scheduler);
        }

        public static Task<TResult> ThenAll<TResult>(this IEnumerable<Task> previousTasks, Func<object[], Task<TResult>> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, r => next(r), scheduler);
        }

        public static Task<TResult> ThenAll<T, TResult>(this IEnumerable<Task<T>> previousTasks, Func<T[], Task<TResult>> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, r => next(r), scheduler);
        }

        public static Task<TResult> ThenAll<TResult>(this IEnumerable<Task> previousTasks, Func<object[], TResult> next, TaskScheduler scheduler = null)
        {
            var tasks = previousTasks.ObjectTypedTasksFromTasks();
            return ThenAllImpl(tasks, r => TaskBuilder.FromResult(next(r)), scheduler);
        }

        public static Task<TResult> ThenAll<T, TResult>(this IEnumerable<Task<T>> previousTasks, Func<T[], TResult> next, TaskScheduler scheduler = null)
        {
            return ThenAllImpl(previousTasks, r => TaskBuilder.FromResult(next(r)), scheduler);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception is reported through the task.")]
        private static Task<TResult> ThenAllImpl<T, TResult>(IEnumerable<Task<T>> previousTasks, Func<T[], Task<TResult>> next, TaskScheduler scheduler = null)
        {
            // These checks run synchronously, so a null sequence or callback throws at the call
            // site rather than through the returned task.
            Parameter.RequiresNotNull(previousTasks);
            Parameter.RequiresNotNull(next);
            // A null scheduler becomes TaskScheduler.Default, so the continuation does not run on
            // the caller's current scheduler.
            scheduler = scheduler ?? TaskScheduler.Default;
            // The returned task belongs to this source and is completed by hand inside the
            // continuation, so callers see the outcome of next rather than that of the
            // continuation itself.
            var tcs = new TaskCompletionSource<TResult>();

            // ToArray enumerates previousTasks exactly once; for wrapped plain tasks, this is
            // where each wrapper and its continuation are created. TaskFactory.ContinueWhenAll
            // throws ArgumentException for an empty array, so an empty sequence fails here rather
            // than through the returned task.
            Task.Factory.ContinueWhenAll(previousTasks.ToArray(), tasks =>
            {
                // Collects the flattened inner exceptions of every faulted input, so nested
                // AggregateExceptions do not pile up and the result faults with all failures
                // together.
                var exceptions = from t in tasks
                                 where t.IsFaulted
                                 from e in t.Exception.Flatten().InnerExceptions
                                 select e;
                // Faults take precedence over cancellation: if one input faulted and another was
                // cancelled, the result is faulted.
                if(exceptions.Count() > 0)
                {
                    tcs.TrySetException(exceptions);
                    return;
                }

                // With no faults present, a single cancelled input is enough to cancel the result,
                // and next never runs.
                var cancellation = tasks.FirstOrDefault(t => t.IsCanceled);
                if (cancellation != null)
                {
                    tcs.TrySetCanceled();
                    return;
                }

                try
                {
                    // Every input has succeeded by this point, so Result neither blocks nor
                    // throws. Results keep the input order: inputs yielding 2 and 5 give [2, 5].
                    var results = tasks.Select(t => t.Result).ToArray();
                    // The task returned by next is passed to TrySetOutcome, so the result
                    // completes from that task. An exception thrown directly by next is caught
                    // below.
                    tcs.TrySetOutcome(next(results));
                }
                catch (OperationCanceledException)
                {
                    // An OperationCanceledException thrown by next is reported as a cancellation,
                    // not as a fault.
                    tcs.TrySetCanceled();
                }
                catch (Exception exception)
                {
                    tcs.TrySetException(exception);
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, scheduler);

            return tcs.Task;
        }

        /// <summary>
        /// Reads Result by reflection when the task's runtime type is generic and returns null for
        /// a plain Task. This lets a sequence of Task be treated as Task&lt;object&gt; without
        /// knowing T.
        /// </summary>
        private static object GetTaskResult(Task t)
        {
            if(t.GetType().IsGenericType)
            {
                return t.GetType().GetProperty("Result").GetValue(t, null);
            }
            else
            {
                return null;
            }
        }

        private static IEnumerable<Task<object>> ObjectTypedTasksFromTasks(this IEnumerable<Task> tasks)
        {
            return tasks.Select(task =>
            {
                var tcs = new TaskCompletionSource<object>();
                // Copies each input's outcome onto its Task<object>. A cancelled input stays
                // cancelled, a fault passes on its flattened inner exceptions, and a success
                // carries the value from GetTaskResult. ExecuteSynchronously lets the copy run on
                // the thread that completes the input.
                task.ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                    }
                    else if (t.IsFaulted)
                    {
                        tcs.TrySetException(t.Exception.Flatten().InnerExceptions);
                    }
                    else
                    {
                        tcs.TrySetResult(GetTaskResult(task));
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
                return tcs.Task;
            });
        }

        /// <summary>
        /// Runs next once the task has succeeded. If the task faulted, next is skipped and the
        /// returned task faults; if it was cancelled, the returned task is cancelled.
        /// </summary>
        public static Task<TResult> Then<TResult>(this Task previousTask, Func<TResult> next, TaskScheduler scheduler = null)
        {
            // The one-element array selects the plain-Task ThenAll overload for Func<TResult>. The
            // single result that GetTaskResult produces is ignored, and next is called with no
            // arguments.
            return new[] { previousTask }.ThenAll(next, scheduler);
        }
    }
}
