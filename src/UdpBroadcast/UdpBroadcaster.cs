/*
 * Sends datagrams to the loopback broadcast address on the port given to Init. The object
 * overloads serialize through Serializer first. Init must run before any Send, because the sends
 * rely on the connected default endpoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CA.Core.UdpBroadcast.Private;

namespace CA.Core.UdpBroadcast
{
	public class UdpBroadcaster : IUdpBroadcaster, IDisposable
	{
		private readonly UdpClient udpClient = new UdpClient();

		public void Init(int port)
		{
			// Connect fixes the default remote endpoint that the endpoint-less Send overloads
			// need. Without it, UdpClient.Send throws InvalidOperationException.
			IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Parse("127.255.255.255"), port);
			udpClient.Connect(remoteEndpoint);
		}

		public void Send(byte[] buffer)
		{
			udpClient.Send(buffer, buffer.Length);
		}

		public void Send<T>(T obj)
		{
			byte[] bytes = Serializer.ToBytes(obj);
			udpClient.Send(bytes, bytes.Length);
		}

		public Task SendAsync(byte[] buffer)
		{
			return udpClient.SendAsync(buffer, buffer.Length);
		}

		public Task SendAsync<T>(T obj)
		{
			byte[] bytes = Serializer.ToBytes(obj);
			return udpClient.SendAsync(bytes, bytes.Length);
		}

		#region IDisposable Support

		private bool disposedValue = false;

		/// <summary>
		/// The flag makes repeated Dispose calls harmless, so the client is disposed only once.
		/// </summary>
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
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
