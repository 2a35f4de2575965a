using System;
using System.Threading.Tasks;

namespace CA.Core.Udp
{
    /// <summary>
    /// Sends datagrams (raw bytes, or objects as UTF-8 JSON) to the loopback broadcast address on one port.
    /// </summary>
    public interface IUdpBroadcaster : IDisposable
    {
        /// <summary>
        /// Sets the port; must run before any Send.
        /// </summary>
        void Init(int port);

        void Send(byte[] buffer);

        void Send<T>(T obj);

        Task SendAsync(byte[] buffer);

        Task SendAsync<T>(T obj);
    }
}
