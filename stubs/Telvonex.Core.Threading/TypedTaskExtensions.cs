// Stand-in for the outside Telvonex.Core.Threading TypedTaskFromTask extension: a Task<object> that ends
// as the given task ends (result null on success).
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public static class TypedTaskExtensions
    {
        public static Task<object> TypedTaskFromTask(this Task task)
        {
            var tcs = new TaskCompletionSource<object>();
            tcs.TrySetOutcome(task);
            return tcs.Task;
        }
    }
}
