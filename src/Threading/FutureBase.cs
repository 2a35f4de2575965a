using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

namespace CA.Core.Threading
{
    /// <summary>
    /// Future.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    [Obsolete("Use Task<TResult> instead.")]
    public abstract class FutureBase<TResult> : IDisposable
    {
        private readonly Thread thread;
        /// <summary>
        /// Manual reset keeps the event signalled after completion, so every Get call, including
        /// later ones, returns without blocking.
        /// </summary>
        private readonly ManualResetEvent readyEvent = new ManualResetEvent(false);
        private TResult result;
        private bool isDisposed;
        /// <summary>
        /// Holds a non-fatal exception from DoWork; fatal exceptions escape the worker thread
        /// instead and the event is never set.
        /// </summary>
        private Exception thrownException;

        /// <summary>
        /// Initializes a new instance of the <see cref="FutureBase{TResult}" /> class.
        /// </summary>
        protected FutureBase()
        {
            thread = new Thread(DoInternalWork);
            thread.IsBackground = true;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="FutureBase{TResult}" /> class.
        /// </summary>
        ~FutureBase()
        {
            // Finalizer passes false so readyEvent is not closed here; it may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is finished.
        /// </summary>
        /// <value><see langword="true" /> if this instance is done; otherwise, <see langword="false" />.</value>
        public bool IsDone { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance was canceled.
        /// </summary>
        /// <value><see langword="true" /> if this instance is cancelled; otherwise, <see langword="false" />.</value>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Gets or sets an object with state information.
        /// </summary>
        public object State { get; set; }

        /// <summary>
        /// Gets the result for the query, blocking if the result has not yet been computed.
        /// </summary>
        /// <returns>The result.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It is a blocking call and it should be done only when required. Property could indicate the value is already calculated or that the call is lightweight.")]
        public TResult Get()
        {
            // Wait until the work has finished.
            readyEvent.WaitOne();

            // If there was an error, then throw it.
            if (thrownException != null)
            {
                // Rethrowing the stored exception object resets its stack trace to this point, and
                // every Get call throws the same instance.
                throw thrownException;
            }

            return result;
        }

        /// <summary>
        /// Gets the result for the Future query, blocking if the result have not yet been computed or timespan elapsed.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns>
        /// The result.
        /// </returns>
        /// <exception cref="System.TimeoutException">Thrown when this instance did not complete in time.</exception>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It is a blocking call and it should be done only when required. Property could indicate the value is already calculated or that the call is lightweight.")]
        public TResult Get(TimeSpan timeSpan)
        {
            // A negative TimeSpan other than -1 ms throws ArgumentOutOfRangeException from
            // WaitOne.
            if (!readyEvent.WaitOne(timeSpan))
            {
                throw new TimeoutException(
                    string.Format(CultureInfo.InvariantCulture, "Future timed out after {0}.", timeSpan));
            }

            // If there was an error, then throw it.
            if (thrownException != null)
            {
                throw thrownException;
            }

            return result;
        }

        /// <summary>
        /// Interrupts the query future.
        /// </summary>
        public void Interrupt()
        {
            // Interrupt only takes effect if the worker is blocked or next blocks; IsCanceled is
            // set even when the thread has already finished.
            thread.Interrupt();
            IsCanceled = true;
        }

        /// <summary>
        /// Aborts the task running the query future.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It could potentially throw exceptions and should not be done lightly.")]
        public void Abort()
        {
            // Thread.Abort throws PlatformNotSupportedException on .NET Core and later runtimes.
            thread.Abort();
            IsCanceled = true;
        }

        /// <summary>
        /// Sets the specified result.
        /// </summary>
        /// <param name="newResult">The new result.</param>
        /// <exception cref="System.InvalidOperationException"><see cref="IsDone"/> is <see langword="false"/> and <see cref="IsCanceled"/> is <see langword="false"/>.</exception>
        public void Set(TResult newResult)
        {
            // Set is only allowed once the worker has finished or the future was cancelled; it
            // overwrites the computed result seen by later Get calls.
            if (!IsDone && !IsCanceled)
            {
                throw new InvalidOperationException("Future is still running.");
            }

            result = newResult;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources;
        /// <see langword="false" /> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Closing the event while a thread waits in Get makes that call throw
                // ObjectDisposedException; a worker that finishes later skips setting it.
                readyEvent.Close();
            }

            isDisposed = true;
        }

        /// <summary>
        /// When overridden in a derived class, performs query task computations.
        /// </summary>
        /// <returns>The query results.</returns>
        protected abstract TResult DoWork();

        /// <summary>
        /// Starts this instance.
        /// </summary>
        protected void Start()
        {
            thread.Start();
        }

        /// <summary>
        /// Called on the new thread, it calls the derived class to do the work and notifies when done.
        /// </summary>
        private void DoInternalWork()
        {
            try
            {
                result = DoWork();
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                // A ThreadInterruptedException from Interrupt is non-fatal and lands here, so Get
                // then rethrows it.
                thrownException = ex;
            }
            finally
            {
                // Signal to all the other threads that we are done.
                IsDone = true;
                try
                {
                    readyEvent.Set();
                }
                catch (ObjectDisposedException)
                {
                    // Disposed before the work finished: nobody can wait on the event any more.
                }
            }
        }
    }
}
