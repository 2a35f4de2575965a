/*
 * Listener contract that starts and stops, accepts TcpClient instances asynchronously with
 * cancellation, and turns each into an ITcpConnection. Its bound state and port are nullable.
 */
#nullable enable

using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.WebProxy.TcpConnection;

namespace CA.Core.WebProxy.ProxyEndpointListener
{
    public interface IProxyEndpointListener
    {
        bool? ServerIsBound { get; }

        int? Port { get; }

        void Start();

        void Stop();

        Task<TcpClient> AcceptTcpClientAsync(CancellationToken cancellationToken);

        ITcpConnection CreateConnection(TcpClient tcpClient);
    }
}
