// Stand-in for the outside WindowsClientApi.Common.IResults<T>: a sink that results are posted to one
// by one, with a wait until the posted ones are handled.
using System.Threading;
using System.Threading.Tasks;

namespace WindowsClientApi.Common
{
    public interface IResults<T>
    {
        long TaskChainLength { get; }

        void Post(T result);

        Task WhenPostedAsync(CancellationToken ct = default(CancellationToken));
    }
}
