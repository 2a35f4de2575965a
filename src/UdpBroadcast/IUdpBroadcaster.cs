/*
 * Sends raw or serialized datagrams to a port set by Init.
 */
using System.Threading.Tasks;

namespace CA.Core.UdpBroadcast
{
	public interface IUdpBroadcaster
	{
		void Init(int port);

		void Send(byte[] buffer);

		void Send<T>(T obj);

		Task SendAsync(byte[] buffer);

		Task SendAsync<T>(T obj);
	}
}
