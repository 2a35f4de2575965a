/*
 * Listens on the loopback address at the port given to Init and returns raw datagrams or
 * deserialized objects. The synchronous methods block until a datagram arrives. ReceiveAsync<T>
 * returns default(T) on non-fatal failures, while the other methods let exceptions propagate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CA.Core.UdpBroadcast.Private;

namespace CA.Core.UdpBroadcast
{
	internal class UdpReceiver : IUdpReceiver, IDisposable
	{
		private readonly UdpClient udpClient = new UdpClient();

		public void Init(int port)
		{
			// Address reuse must be set before Bind to take effect. It lets several receivers on
			// this machine share the same port.
			udpClient.ExclusiveAddressUse = false;
			udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			udpClient.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
		}

		public UdpReceiveResult Receive()
		{
			// A placeholder endpoint, which Receive overwrites with the sender's address.
			IPEndPoint remoteEndpoint = new IPEndPoint(0, 0);
			return new UdpReceiveResult(udpClient.Receive(ref remoteEndpoint), remoteEndpoint);
		}

		public T Receive<T>()
		{
			byte[] bytes = Receive().Buffer;
			return Serializer.To<T>(bytes);
		}

		public Task<UdpReceiveResult> ReceiveAsync()
		{
			return udpClient.ReceiveAsync();
		}

		public async Task<T> ReceiveAsync<T>()
		{
			try
			{
				// A datagram that deserializes to a non-T root also gives default(T), so callers
				// cannot tell it apart from a failure.
				byte[] bytes = (await udpClient.ReceiveAsync()).Buffer;
				return Serializer.To<T>(bytes);
			}
			catch (Exception exception) when (exception.IsNotFatal())
			{
				// Suppress non-fatal exceptions thrown while receiving or deserializing.
				return default(T);
			}
		}

		#region IDisposable Support

		private bool disposedValue = false;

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

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
