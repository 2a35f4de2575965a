/*
 * Receives raw datagrams or deserialized objects on a port set by Init.
 */
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CA.Core.UdpBroadcast
{
	public interface IUdpReceiver
	{
		void Init(int port);

		UdpReceiveResult Receive();

		T Receive<T>();

		Task<UdpReceiveResult> ReceiveAsync();

		Task<T> ReceiveAsync<T>();
	}
}
