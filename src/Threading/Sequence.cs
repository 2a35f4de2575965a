namespace CA.Core.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Threading;

    /// <summary>
    /// A sequential execution flow.
    /// </summary>
    /// <remarks>
    /// This class defines atomic sequences operation to manage use cases. They correspond to loop instruction \!for or \?while.
    /// </remarks>
    [SuppressMessage("Telvonex.StyleCop.CodeRules", "AX1004:MethodsReturningTasksShouldHaveAsyncSuffix", Justification = "Exclude framework methods.")]
    public static class Sequence
    {
        /// <summary>
        /// A succeeded task to use as a mark to continue loop.
        /// </summary>
        private static readonly Task Continuation = TaskBuilder.FromIsCompleted();

        /// <summary>
        /// Gets a succeeded task to use as a mark to continue loop.
        /// </summary>
        public static Task Continue
        {
            // Returning this completed task from a loop action makes the loop move on to the next
            // item at once.
            get { return Continuation; }
        }

        /// <summary>
        /// Breaks the sequence operation.
        /// </summary>
        /// <returns>The broken task.</returns>
        public static Task Break()
        {
            // This throws before returning, so calling it inside a loop action ends the loop
            // normally rather than faulting it.
            throw new BreakException();
        }

        /// <summary>
        /// Asynchronously iterates on an array.
        /// </summary>
        /// <typeparam name="T">The type of array element.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="loopActionTask">The task of the action executed for each element.</param>
        /// <returns>The task that complete when all elements have been iterated.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification = "ForEachAsync is not wanted here.")]
        public static Task ForeachAsync<T>(IEnumerable<T> collection, Func<T, Task> loopActionTask)
        {
            return ForeachAsync(collection, 1, loopActionTask);
        }

        /// <summary>
        /// Asynchronously iterates on an array with maximum concurrency.
        /// </summary>
        /// <typeparam name="T">The type of array element.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="maxConcurrencyLevel">The max concurrency level.</param>
        /// <param name="loopActionTask">The task of the action executed for each element.</param>
        /// <returns>The task that complete when all elements have been iterated.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification = "ForEachAsync is not wanted here.")]
        public static Task ForeachAsync<T>(IEnumerable<T> collection, int maxConcurrencyLevel, Func<T, Task> loopActionTask)
        {
            if (maxConcurrencyLevel <= 0)
            {
                throw new ArgumentException("maxConcurencyLevel <= 0");
            }

            // A null collection is not checked here; it fails when Iterate calls GetEnumerator.
            return Iterate(collection, maxConcurrencyLevel, loopActionTask);
        }

        /// <summary>
        /// Asynchronously iterates on an integer range.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The array length.</param>
        /// <param name="loopActionTask">The task of the action executed for each element.</param>
        /// <returns>The task that complete when all elements have been iterated.</returns>
        public static Task ForAsync(int startIndex, int length, Func<int, Task> loopActionTask)
        {
            return ForAsync(startIndex, length, 1, loopActionTask);
        }

        /// <summary>
        /// Asynchronously iterates on an integer range with maximum concurrency.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The array length.</param>
        /// <param name="maxConcurrencyLevel">The max concurrency level.</param>
        /// <param name="loopActionTask">The task of the action executed for each element.</param>
        /// <returns>The task that complete when all elements have been iterated.</returns>
        public static Task ForAsync(int startIndex, int length, int maxConcurrencyLevel, Func<int, Task> loopActionTask)
        {
            // An empty range is rejected instead of completing at once.
            if (length <= 0)
            {
                throw new ArgumentException("length <= 0");
            }

            if (maxConcurrencyLevel <= 0)
            {
                throw new ArgumentException("maxConcurencyLevel <= 0");
            }

            // Workers beyond the number of items would only find nothing to do, so the count is
            // capped at the range length.
            if (maxConcurrencyLevel > length)
            {
                maxConcurrencyLevel = length;
            }

            var enumerable = CreateIntegerRange(startIndex, length);
            return Iterate(enumerable, maxConcurrencyLevel, loopActionTask);
        }

        /// <summary>
        /// Iterates while condition is true.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="loopActionTask">The task of the action executed when condition is true.</param>
        /// <returns>The task that complete when condition is false.</returns>
        public static Task WhileAsync(Func<bool> condition, Func<Task> loopActionTask)
        {
            return WhileAsync(condition, 1, loopActionTask);
        }

        /// <summary>
        /// Iterates while condition is true, with maximum concurrency.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="maxConcurrencyLevel">The max concurrency level.</param>
        /// <param name="loopActionTask">The task of the action executed when condition is true.</param>
        /// <returns>The task that complete when condition is false.</returns>
        public static Task WhileAsync(Func<bool> condition, int maxConcurrencyLevel, Func<Task> loopActionTask)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }

            if (maxConcurrencyLevel <= 0)
            {
                throw new ArgumentException("maxConcurencyLevel <= 0");
            }

            var enumerable = CreateWhileRange(condition);
            // The condition is evaluated under the enumerator lock, so it is never run
            // concurrently, but loop bodies can be.
            return Iterate(enumerable, maxConcurrencyLevel, (object target) => loopActionTask());
        }

        /// <summary>
        /// Enumerates an integer range.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The array length.</param>
        /// <returns>An enumerable of indice index.</returns>
        private static IEnumerable<int> CreateIntegerRange(int startIndex, int length)
        {
            for (var i = startIndex; i < startIndex + length; i++)
            {
                yield return i;
            }
        }

        /// <summary>
        /// Enumerates until condition func is false, as a while.
        /// </summary>
        /// <param name="condition">The condition for continuing iteration.</param>
        /// <returns>An enumerable of indice index.</returns>
        private static IEnumerable<object> CreateWhileRange(Func<bool> condition)
        {
            while (condition())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Iterates an enumerable of elements.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="enumerable">The enumerable of elements.</param>
        /// <param name="concurrencyLevel">The concurrency level.</param>
        /// <param name="loopActionTask">The task of the action executed for each element.</param>
        /// <returns>The task that complete when enumerable finished.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception is reported through the task.")]
        private static Task Iterate<T>(IEnumerable<T> enumerable, int concurrencyLevel, Func<T, Task> loopActionTask)
        {
            var resultTask = new TaskCompletionSource<object>();
            var enumerator = new ThreadSafeEnumerator<T>(enumerable);
            // Each worker decrements this once, when it finds nothing left; the last one to do so
            // completes the result.
            int startedCount = concurrencyLevel;
            Action<Task> nextLoopAction = null;

            nextLoopAction = (Task previousLoopTask) =>
                {
                    try
                    {
                        // Manage break or operation cancelation.
                        if (previousLoopTask.IsFaulted && previousLoopTask.Exception.InnerException is BreakException)
                        {
                            resultTask.TrySetResult(null);
                            enumerator.SetBreak();
                        }

                        // A break is also faulted, so this branch calls TrySetOutcome too, but it
                        // has no effect once the result was set above.
                        if (previousLoopTask.IsCanceled || previousLoopTask.IsFaulted)
                        {
                            resultTask.TrySetOutcome(previousLoopTask);
                        }
                        else
                        {
                            // Trying to get an item to iterate on.
                            T item;
                            var enumerated = enumerator.TryGetNextItem(out item);

                            // If an item is obtained, execute action, then complete the task.
                            if (enumerated)
                            {
                                // An action that throws synchronously, including Break(), is
                                // caught below rather than producing a task.
                                var task = loopActionTask(item);
                                // Each worker chains its next step on the finish of its own item,
                                // which keeps at most concurrencyLevel items running.
                                task.ContinueWith(loopTask => nextLoopAction(loopTask));
                            }
                            else if (Interlocked.Decrement(ref startedCount) == 0)
                            {
                                resultTask.TrySetResult(null);
                            }
                        }
                    }
                    catch (BreakException)
                    {
                        resultTask.TrySetResult(null);
                        enumerator.SetBreak();
                    }
                    catch (OperationCanceledException)
                    {
                        resultTask.TrySetCanceled();
                    }
                    catch (Exception ex)
                    {
                        resultTask.TrySetException(ex);
                    }
                };

            StartIteration(concurrencyLevel, nextLoopAction);

            return resultTask.Task;
        }

        /// <summary>
        /// Starts the iteration of the enumerator.
        /// </summary>
        /// <param name="maxConcurrencyLevel">The max concurrency level.</param>
        /// <param name="nextLoopAction">The action to run after previous iteration.</param>
        private static void StartIteration(int maxConcurrencyLevel, Action<Task> nextLoopAction)
        {
            // Fist call.
            var runningTask = TaskBuilder.FromIsCompleted();
            // All workers start from one already completed task, so each first step runs as a
            // separate continuation.
            for (var i = 0; i < maxConcurrencyLevel; i++)
            {
                runningTask.ContinueWith(task => nextLoopAction(task));
            }
        }

        /// <summary>
        /// Thread safe enumerator and enumeration mecanism.
        /// </summary>
        /// <typeparam name="T">The element type enumerated.</typeparam>
        private class ThreadSafeEnumerator<T>
        {
            /// <summary>
            /// The underlying enumerator.
            /// </summary>
            private readonly IEnumerator<T> enumerator;

            /// <summary>
            /// Indicates if enumeration is breaked.
            /// </summary>
            private bool isBreak;

            /// <summary>
            /// Initializes a new instance of the ThreadSafeEnumerator class.
            /// </summary>
            /// <param name="enumerable">The undrelying enumerator.</param>
            internal ThreadSafeEnumerator(IEnumerable<T> enumerable)
            {
                this.enumerator = enumerable.GetEnumerator();
            }

            /// <summary>
            /// Try to get the next item to iterate.
            /// </summary>
            /// <param name="item">The item to iterate.</param>
            /// <returns>True if an item was obtained, else iteration is finsished.</returns>
            internal bool TryGetNextItem(out T item)
            {
                // The lock serializes MoveNext and Current because several workers ask for items
                // concurrently.
                lock (this.enumerator)
                {
                    if (this.isBreak)
                    {
                        item = default(T);
                        return false;
                    }

                    var moveNext = this.enumerator.MoveNext();
                    item = !moveNext ? default(T) : this.enumerator.Current;
                    return moveNext;
                }
            }

            /// <summary>
            /// Breaks the iteration of the enumerable.
            /// </summary>
            internal void SetBreak()
            {
                lock (this.enumerator)
                {
                    this.isBreak = true;
                }
            }
        }

        /// <summary>
        /// Exception thraws to break the sequence.
        /// </summary>
        [Serializable]
        [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic", Justification = "Should be private here.")]
        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "Not needed here.")]
        private class BreakException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the BreakException class.
            /// </summary>
            public BreakException()
            {
            }
        }
    }
}
