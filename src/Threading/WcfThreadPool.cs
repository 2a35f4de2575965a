using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Threading;

namespace CA.Core.Threading
{
	/// <summary>
	/// WcfThreadPool class allows to run tasks with pool of threads.
	/// Pool's parameters like min and max threads count are defined in <see cref="WcfThreadPool"/> class members.
	/// </summary>
	[SuppressMessage("Telvonex.StyleCop.CodeRules", "AX1004:MethodsReturningTasksShouldHaveAsyncSuffix", Justification = "Methods are named after framework methods.")]
    public static class WcfThreadPool
    {
        /// <summary>
        /// Max threads to create
        /// </summary>
        public static readonly int MaxThreadCount = 100;

        /// <summary>
        /// Min threads to keep
        /// </summary>
        public static readonly int MinThreadCount = 5;

        /// <summary>
        /// Static field initializers run in textual order. MinThreadCount (5) and MaxThreadCount
        /// (100) are declared above, so they are set before this line. If this field moved above
        /// them, the scheduler would be built with 0 and 0. One scheduler is shared by every
        /// caller.
        /// </summary>
        private static readonly AdaptablePoolOfThreadsTaskScheduler AdaptableTaskScheduler
			= new AdaptablePoolOfThreadsTaskScheduler(MinThreadCount, MaxThreadCount, "WCFPool");

		/// <summary>
		/// Gets the number of threads in the WcfThreadPool pool.
		/// </summary>
		public static int ThreadCount
		{
			get { return AdaptableTaskScheduler.ThreadCount; }
		}

		/// <summary>
		/// Gets the peak (maximum) number of threads at one time.
		/// </summary>
		public static int PeakThreadCount
		{
			get { return AdaptableTaskScheduler.PeakThreadCount; }
		}

        /// <summary>
        /// Runs the specified function within the WcfThreadPool.
        /// </summary>
        public static Task<TResult> Run<TResult>(Func<TResult> function)
        {
	        // Passing the scheduler explicitly makes the task run on this pool, not on
	        // TaskScheduler.Current. With CancellationToken.None the task cannot be cancelled
	        // before it starts.
	        return Task.Factory.StartNew(function, 
									CancellationToken.None,
									TaskCreationOptions.None,
									AdaptableTaskScheduler);
        }

        /// <summary>
        /// If ct is cancelled before the task starts, the task goes to Canceled without running
        /// action. Once action is running, it must observe ct itself.
        /// </summary>
        public static Task<TResult> Run<TResult>(Func<TResult> action, CancellationToken ct)
        {
            return Task.Factory.StartNew( action,
                                          ct,
                                          TaskCreationOptions.None,
                                          AdaptableTaskScheduler);
        }

        public static Task Run(Action action)
        {
            // Runs on the same pool as the other overloads, with no way to cancel it.
            return Task.Factory.StartNew(action,
                                         CancellationToken.None,
                                         TaskCreationOptions.None,
                                         AdaptableTaskScheduler);
        }
    }
}
