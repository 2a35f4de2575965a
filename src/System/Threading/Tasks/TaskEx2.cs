using Telvonex.Luna.Extensions;
using Telvonex.Core.Logging;
using Telvonex.Core.Contracts;

namespace System.Threading.Tasks;


public static class TaskEx2
{
    /// <summary>
    /// Returns the same shared, already completed task on every call, so callers can await it
    /// without allocating a new one.
    /// </summary>
    public static Task FromIsCompleted() => CompletedTask;

    private static readonly Task CompletedTask = Task.FromResult(true);

    /// <summary>
    /// Makes a task cancellable by another mechanism: does not actually cancel the task itself
    /// </summary>
    /// <typeparam name="T">The TASK's return type</typeparam>
    /// <param name="task">Task to make cancellable</param>
    /// <param name="cancellationToken">Cancellation token that cancels this operation</param>
    /// <returns>Awaitable task</returns>
    public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        // The token completes this source. It never touches the wrapped task, which keeps running
        // after a cancellation.
        var tcs = new TaskCompletionSource<bool>();
        // The source is passed as callback state instead of being captured. Leaving the using
        // block unregisters the callback, so a later cancel does nothing here.
        using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s!).TrySetResult(true), tcs))
        {
            // If the cancellation side finishes first, the wrapped task's eventual outcome is not
            // observed by this method.
            if (task != await Task.WhenAny(task, tcs.Task))
                throw new OperationCanceledException(cancellationToken);
            
        }
        // The task is already complete here, so awaiting it rethrows its own exception or
        // cancellation instead of an AggregateException.
        return await task;
    }

    /// <summary>
    /// Makes a task cancellable by another mechanism: does not actually cancel the task itself
    /// </summary>
    /// <param name="task">Task to make cancellable</param>
    /// <param name="cancellationToken">Cancellation token that cancels this operation</param>
    /// <returns>Awaitable task</returns>
    public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
    {
        // Same pattern as the generic overload, without a result.
        var tcs = new TaskCompletionSource<bool>();
        using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s!).TrySetResult(true), tcs))
        {
            if (task != await Task.WhenAny(task, tcs.Task))
                throw new OperationCanceledException(cancellationToken);         
        }
        await task;
    }


    /// <summary>
    /// Runs the supplied function over the supplied items paralleling the operation
    /// </summary>
    public static async Task<IEnumerable<TResult>> Parallel<T, TResult>(IEnumerable<T> items, Func<T, Task<TResult>> func)
        => await Task.WhenAll(items.Select(func));


    /// <summary>
    /// Runs the supplied function over the supplied items paralleling the operation
    /// </summary>
    public static async Task Parallel<T>(IEnumerable<T> items, Func<T, Task> func)
        => await Task.WhenAll(items.Select(func));

    /// <summary>
    /// Invokes a function on a sequence of supplied items paralleling the execution with the supplied chunk size
    /// </summary>
    /// <typeparam name="T">Supplied item Type</typeparam>
    /// <param name="items">Sequence of items</param>
    /// <param name="chunkSize">Number of concurrent execution</param>
    /// <param name="func">Function to be executed for each item</param>
    public static async Task Parallel<T>(IEnumerable<T> items, Func<T, Task> func, int chunkSize)
        => await Parallel(items, async (item) =>
        {
            // The dummy result lets the throttled overload that returns results do the work.
            await func(item);
            return 0;
        }, chunkSize);


    /// <summary>
    /// Invokes a function on a sequence of supplied items paralleling the execution with the supplied chunk size
    /// </summary>
    /// <typeparam name="T">Supplied item Type</typeparam>
    /// <typeparam name="TResult">Function result Type</typeparam>
    /// <param name="items">Sequence of items</param>
    /// <param name="chunkSize">Number of concurrent execution</param>
    /// <param name="func">Function to be executed for each item</param>
    public static async Task<IEnumerable<TResult>> Parallel<T, TResult>(IEnumerable<T> items, Func<T, Task<TResult>> func, int chunkSize)
    {
        // Must be positive. A negative count throws from SemaphoreSlim, and zero gives no slot, so
        // no item ever starts. For example, 3 with 10 items runs at most 3 calls at once.
        var semaphore = new SemaphoreSlim(chunkSize);

        // Select creates every item task up front, and each one waits for a slot. WhenAll keeps
        // results in input order and faults if any item faulted, but only after all items end.
        return await Task.WhenAll(items.Select(async item =>
        {
            await semaphore.WaitAsync();
            try
            {
                return await func(item);
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                // The failure is logged and rethrown, so WhenAll still sees it. Exceptions for
                // which IsNotFatal is false skip the log.
                Log.Warn($"An error occurred in a function running in parallel: {ex}");
                throw;
            }
            finally
            {
                // Releasing in finally frees the slot even when an item fails. Otherwise the
                // remaining items would wait forever.
                semaphore.Release();
            }
        }));
    }

    /// <summary>
    /// Asynchronously waits for one or more of the supplied tasks to complete successfully and returns the respective task results
    /// </summary>
    public static Task<TResult[]> WhenSome<TResult>(params Task<TResult>[] tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeImpl(tasks);
    }

    /// <summary>
    /// Asynchronously waits for one or more of the supplied tasks to complete successfully and returns the respective task results
    /// </summary>
    public static Task<TResult[]> WhenSome<TResult>(IEnumerable<Task<TResult>> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeImpl(tasks);
    }

    /// <summary>
    /// Asynchronously waits for one or more of the supplied tasks to complete successfully and returns the respective tasks
    /// </summary>
    public static Task<Task[]> WhenSome(params Task[] tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeImpl(tasks);
    }
   
    /// <summary>
    /// Asynchronously waits for one or more of the supplied tasks to complete successfully and returns the respective tasks
    /// </summary>
    public static Task<Task[]> WhenSome(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeImpl(tasks);
    }

    /// <summary>
    /// Asynchronously waits for all of the supplied tasks to complete and returns the ones that failed
    /// </summary>
    public static Task<Task[]> WhenSomeFailed(params Task[] tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeFailedImpl(tasks);
    }

    /// <summary>
    /// Asynchronously waits for all of the supplied tasks to complete and returns the ones that were canceled
    /// </summary>
    public static Task<Task[]> WhenSomeCanceled(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeCanceledImpl(tasks);
    }

    /// <summary>
    /// Asynchronously waits for all of the supplied tasks to complete and returns the ones that were canceled
    /// </summary>
    public static Task<Task[]> WhenSomeCanceled(params Task[] tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeCanceledImpl(tasks);
    }



    /// <summary>
    /// Asynchronously waits for all of the supplied tasks to complete and returns the ones that failed
    /// </summary>
    public static Task<Task[]> WhenSomeFailed(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        return WhenSomeFailedImpl(tasks);
    }

    /// <summary>
    /// Waits for a single task in the provided collection of tasks to return a value that is true w.r.t. a provided predicate.
    /// </summary>
    public static async Task<T> WhenAnyReturnsTrueAsync<T>
        (IEnumerable<Task<T>> tasks, Func<T, bool> predicate)
    {
        // Copied so finished tasks can be removed without touching the caller's sequence. An empty
        // sequence makes Task.WhenAny throw ArgumentException.
        var taskList = tasks.ToList();
        Task<T> completedTask;

        // Stops at the first finished task whose result satisfies the predicate. If none does, the
        // last finished task's result is returned anyway. A faulted task ends the loop with its
        // exception.
        do
        {
            completedTask = await Task.WhenAny(taskList);
            taskList.Remove(completedTask);
        } while (!predicate(await completedTask) && taskList.Any());

        return await completedTask;
    }

    // Internal

    static Task<TResult[]> WhenSomeImpl<TResult>(IEnumerable<Task<TResult>> tasks)
    {
        // ContinueWhenAll throws ArgumentException for an empty array, so empty input fails at the
        // call instead of yielding an empty result.
        tasks.RequiresNotNull(nameof(tasks));
        var tcs = new TaskCompletionSource<TResult[]>();

        Task.Factory
            .ContinueWhenAll(tasks.ToArray(), all =>
            {
                // Keeps only tasks that ran to completion, in input order. Result therefore
                // neither blocks nor throws here. If every task failed, the array is empty.
                var results= all
                    .Where(t => t.Exception == null && t.IsCanceled == false)
                    .Select(t => t.Result)
                    .ToArray();

                // The returned task never faults or cancels. It only carries the filtered array.
                tcs.TrySetResult(results);
            }, 
            CancellationToken.None, 
            TaskContinuationOptions.ExecuteSynchronously, 
            TaskScheduler.Default);

        return tcs.Task;

    }

    static Task<Task[]> WhenSomeImpl(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        var tcs = new TaskCompletionSource<Task[]>();

        Task.Factory
            .ContinueWhenAll(tasks.ToArray(), all =>
            {
                var results = all
                    .Where(t => t.Exception == null && t.IsCanceled == false)
                    .ToArray();

                tcs.TrySetResult(results);
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);

        return tcs.Task;

    }

    static Task<Task[]> WhenSomeFailedImpl(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        var tcs = new TaskCompletionSource<Task[]>();

        Task.Factory
            .ContinueWhenAll(tasks.ToArray(), all =>
            {
                // Canceled tasks have no Exception, so they are left out of the failed set.
                var results = all
                    .Where(t => t.Exception != null)
                    .ToArray();

                tcs.TrySetResult(results);
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);

        return tcs.Task;

    }

    static Task<Task[]> WhenSomeCanceledImpl(IEnumerable<Task> tasks)
    {
        tasks.RequiresNotNull(nameof(tasks));
        var tcs = new TaskCompletionSource<Task[]>();

        Task.Factory
            .ContinueWhenAll(tasks.ToArray(), all =>
            {
                // Tasks that faulted are excluded even if they were canceled through an exception.
                var results = all
                    .Where(t => t.Exception == null && t.IsCanceled)
                    .ToArray();

                tcs.TrySetResult(results);
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);

        return tcs.Task;

    }
}
