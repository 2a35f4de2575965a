using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CA.Core.Udp.Private;
using JetBrains.Annotations;

namespace CA.Core.Udp
{
    /// <inheritdoc />
    internal class UdpReceiver : IUdpReceiver
    {
        /// <summary>
        /// The socket is created unbound; BindPort must run before any Receive call.
        /// </summary>
        private readonly UdpClient udpClient = new UdpClient();
        private bool disposedValue;

        /// <inheritdoc />
        public void BindPort(int port)
        {
            // disable exclusive use to allow more than one udp process on same port
            udpClient.ExclusiveAddressUse = false;

            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

            // Binding to loopback only means datagrams from other machines are never received.
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <inheritdoc />
        public UdpReceiveResult Receive()
        {
            // Placeholder endpoint that Receive overwrites with the sender's address.
            var remoteEp = new IPEndPoint(0, 0);
            return new UdpReceiveResult(udpClient.Receive(ref remoteEp), remoteEp);
        }

        /// <inheritdoc />
        public T Receive<T>()
        {
            // Unlike ReceiveAsync<T>, socket and deserialization failures propagate to the caller
            // here.
            return Serializer.To<T>(Receive().Buffer);
        }

        /// <inheritdoc />
        public Task<UdpReceiveResult> ReceiveAsync()
        {
            return udpClient.ReceiveAsync();
        }

        /// <inheritdoc />
        public async Task<T> ReceiveAsync<T>()
        {
            try
            {
                // Non-fatal failures, including malformed JSON and a disposed client, are
                // swallowed and surface as default(T), so callers cannot tell an error from a null
                // payload.
                var data = await udpClient.ReceiveAsync();
                return Serializer.To<T>(data.Buffer);
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                return default(T);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // because IUdpReceiver is inheriting from IDisposable
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources;
        /// <see langword="false" /> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    udpClient.Dispose();
                }

                disposedValue = true;
            }
        }
    }
}
