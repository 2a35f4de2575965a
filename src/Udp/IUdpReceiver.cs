using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CA.Core.Udp
{
    /// <summary>
    /// Receives datagrams (raw bytes, or objects from UTF-8 JSON) on a loopback port that several
    /// receivers may share.
    /// </summary>
    public interface IUdpReceiver : IDisposable
    {
        /// <summary>
        /// Binds the port; must run before any Receive.
        /// </summary>
        void BindPort(int port);

        UdpReceiveResult Receive();

        T Receive<T>();

        Task<UdpReceiveResult> ReceiveAsync();

        Task<T> ReceiveAsync<T>();
    }
}
