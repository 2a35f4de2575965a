// Stand-in for the outside Telvonex.Core.Extensions task extensions: FailOnFaulted runs a task fire-and-forget
// and reports a fault as a failure (logged as an error) instead of leaving it unobserved.
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace Telvonex.Core.Extensions
{
    public static class TaskExtensions
    {
        public static void FailOnFaulted(this Task task)
        {
            task.ContinueWith(t => Log.Error("Task failed", t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
