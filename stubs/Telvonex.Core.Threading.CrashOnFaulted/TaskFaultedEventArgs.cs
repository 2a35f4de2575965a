// Stand-in for the outside Telvonex.Core.Threading.CrashOnFaulted.TaskFaultedEventArgs: the faulted task
// and where it was handed to CrashOnFaulted.
using System;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading.CrashOnFaulted
{
    public class TaskFaultedEventArgs : EventArgs
    {
        public TaskFaultedEventArgs(Task faultedTask, TaskInvokerInformation taskInvokerInformation)
        {
            FaultedTask = faultedTask;
            TaskInvokerInformation = taskInvokerInformation;
        }

        public Task FaultedTask { get; }

        public TaskInvokerInformation TaskInvokerInformation { get; }
    }
}
