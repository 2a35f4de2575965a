/*
 * Settable data describing an outgoing connection target: host, port, TLS flag, interface id and
 * an optional proxy address.
 */
namespace CA.Core.WebProxy.TcpConnection
{
    public class HostConnectionInfo
    {
        public string HostName { get; set; }
        public int Port { get; set; }
        public bool IsHttps { get; set; }
        public string InterfaceId { get; set; }
        public string O3CProxyAddress { get; set; }
    }
}
