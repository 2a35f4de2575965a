// Stand-in for the outside Telvonex.Core.Threading.CrashOnFaulted.TaskInvokerInformation: who handed a
// task to CrashOnFaulted (thread, time, synchronization context or scheduler, log context taken as the
// thread name, and the caller's member, file and line).
using System;

namespace Telvonex.Core.Threading.CrashOnFaulted
{
    public sealed class TaskInvokerInformation
    {
        public TaskInvokerInformation(int invokingThreadId, DateTime invokedAt, string contextDescription, string logContext,
            string callerMemberName, string sourceFilePath, int sourceLineNumber)
        {
            InvokingThreadId = invokingThreadId;
            InvokedAt = invokedAt;
            ContextDescription = contextDescription;
            LogContext = logContext;
            CallerMemberName = callerMemberName;
            SourceFilePath = sourceFilePath;
            SourceLineNumber = sourceLineNumber;
        }

        public int InvokingThreadId { get; }

        public DateTime InvokedAt { get; }

        public string ContextDescription { get; }

        public string LogContext { get; }

        public string CallerMemberName { get; }

        public string SourceFilePath { get; }

        public int SourceLineNumber { get; }
    }
}
