// Stand-in for the outside WindowsClientApi.Common.IRemoteResults<T>: the IResults<T> shape as it is
// handed across remoting.
using System.Threading;
using System.Threading.Tasks;

namespace WindowsClientApi.Common
{
    public interface IRemoteResults<T>
    {
        long TaskChainLength { get; }

        void Post(T result);

        Task WhenPostedAsync(CancellationToken ct = default(CancellationToken));
    }
}
