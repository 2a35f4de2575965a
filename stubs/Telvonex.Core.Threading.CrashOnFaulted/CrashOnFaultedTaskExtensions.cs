// Stand-in for the outside Telvonex.Core.Threading.CrashOnFaulted extensions: a fire-and-forget task that
// faults is reported through the TaskFaulted event (whose handler ends the process); with no handler the
// fault is thrown again on a thread of its own, which crashes the process.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading.CrashOnFaulted
{
    public static class CrashOnFaultedTaskExtensions
    {
        /// <summary>Raised (sender null) for each watched task that ends faulted.</summary>
        public static event EventHandler<TaskFaultedEventArgs> TaskFaulted;

        /// <summary>Watches the task; returns the same task.</summary>
        public static Task CrashOnFaulted(
            this Task task,
            [CallerMemberName] string callerMemberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            var context = (object)SynchronizationContext.Current ?? TaskScheduler.Current;
            var invoker = new TaskInvokerInformation(
                Thread.CurrentThread.ManagedThreadId,
                DateTime.Now,
                context.GetType().FullName,
                Thread.CurrentThread.Name,
                callerMemberName,
                sourceFilePath,
                sourceLineNumber);

            task.ContinueWith(
                faulted =>
                {
                    var handler = TaskFaulted;
                    if (handler != null)
                    {
                        handler(null, new TaskFaultedEventArgs(faulted, invoker));
                        return;
                    }

                    var exception = ExceptionDispatchInfo.Capture(faulted.Exception);
                    new Thread(() => exception.Throw()) { IsBackground = true }.Start();
                },
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            return task;
        }
    }
}
