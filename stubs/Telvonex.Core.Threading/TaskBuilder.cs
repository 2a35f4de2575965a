// Stand-in for the outside Telvonex.Core.Threading.TaskBuilder: already finished tasks.
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public static class TaskBuilder
    {
        /// <summary>A task that has already run to completion.</summary>
        public static Task FromIsCompleted() => FromResult<object>(null);

        /// <summary>A task that has already run to completion with the given result.</summary>
        public static Task<T> FromResult<T>(T result)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(result);
            return tcs.Task;
        }
    }
}
