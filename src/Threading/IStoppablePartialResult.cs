using System.Threading.Tasks;
using Telvonex.Core.Threading;

namespace CA.Core.Threading
{
    /// <summary>
    /// A partial-result sink that can be stopped: after <see cref="StopAsync"/> reports are dropped,
    /// and the task it gives ends once the reports already running have finished.
    /// </summary>
    public interface IStoppablePartialResult<T> : IPartialResult<T>
    {
        Task StopAsync();
    }
}
