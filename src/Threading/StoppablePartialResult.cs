/*
 * Decorates an IPartialResult so that reporting can be stopped: StopAsync sets a flag that turns
 * later Report calls into no-ops, and its task completes once every in-flight Report has returned.
 * syncRoot guards isStop and ongoingReports, while the decorated Report itself runs outside the
 * lock.
 */
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Threading;
using JetBrains.Annotations;

namespace CA.Core.Threading
{
    /// <inheritdoc cref="IStoppablePartialResult{T}" />
    public class StoppablePartialResult<T> : IStoppablePartialResult<T>
    {
        private readonly object syncRoot = new object();
        private readonly IPartialResult<T> partialResult;
        private readonly TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
        private int ongoingReports;
        private bool isStop;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoppablePartialResult{T}"/> class.
        /// </summary>
        /// <param name="partialResult">Decorated <see cref="IPartialResult{T}" />.</param>
        public StoppablePartialResult([NotNull] IPartialResult<T> partialResult)
        {
            Parameter.RequiresNotNull(partialResult);
            this.partialResult = partialResult;
        }

        /// <inheritdoc />
        public void Report(T partialResultData)
        {
            lock (syncRoot)
            {
                if (isStop)
                {
                    return;
                }

                // Counted inside the same lock that checks isStop, so StopAsync cannot see zero
                // while this call is about to forward.
                ongoingReports++;
            }

            try
            {
                partialResult.Report(partialResultData);
            }
            finally
            {
                // Runs even if the decorated Report throws, so a failed report still lets a
                // pending stop complete.
                lock (syncRoot)
                {
                    ongoingReports--;
                    if (ongoingReports == 0 && isStop)
                    {
                        tcs.TrySetResult(null);
                    }
                }
            }
        }

        /// <inheritdoc />
        public Task StopAsync()
        {
            lock (syncRoot)
            {
                isStop = true;
                if (ongoingReports == 0)
                {
                    // Repeated StopAsync calls all share this one task, and TrySetResult ignores
                    // any second completion.
                    tcs.TrySetResult(null);
                }

                return tcs.Task;
            }
        }
    }
}
