using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using CA.Core.Udp.Private;
using JetBrains.Annotations;

namespace CA.Core.Udp
{
    /// <inheritdoc />
    public class UdpBroadcaster : IUdpBroadcaster
    {
        private readonly UdpClient udpClient = new UdpClient();
        private bool disposedValue;

        /// <inheritdoc />
        public void Init(int port)
        {
            // loop back socket address
            var address = IPAddress.Parse("127.255.255.255");
            var endpoint = new IPEndPoint(address, port);

            // Connect fixes the default remote endpoint, which is why the Send overloads pass no
            // address; Init must run before any Send.
            udpClient.EnableBroadcast = true;
            udpClient.Connect(endpoint);

            Log.Info("Udp client configured to send to '{0}' on port {1}", address, port);
        }

        /// <inheritdoc />
        public void Send(byte[] buffer)
        {
            udpClient.Send(buffer, buffer.Length);
        }

        /// <inheritdoc />
        public void Send<T>(T obj)
        {
            // The payload is UTF-8 JSON from Serializer, so receivers must decode with
            // Serializer.To using a compatible type.
            var data = Serializer.ToBytes(obj);
            udpClient.Send(data, data.Length);
        }

        /// <inheritdoc />
        public Task SendAsync(byte[] buffer)
        {
            return udpClient.SendAsync(buffer, buffer.Length);
        }

        /// <inheritdoc />
        public Task SendAsync<T>(T obj)
        {
            var data = Serializer.ToBytes(obj);
            return udpClient.SendAsync(data, data.Length);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose is guarded by disposedValue, so repeated calls close the client once only.
            Dispose(true);

            // There is no finalizer here; this call only matters for derived types that add one.
            GC.SuppressFinalize(this);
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
