/*
 * TCP connection contract that opens in one of two ways. As a server it takes an accepted
 * TcpClient, an HTTPS flag and a certificate. As a client it takes host details and a certificate
 * validation callback. It then reads asynchronously and writes synchronously or asynchronously.
 */
#nullable enable

using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CA.Core.WebProxy.TcpConnection
{
    public interface ITcpConnection
    {
        WebProxyConnectionId? ProxyConnectionId { get; }

        bool Connected { get; }

        int ReadTimeout { get; set; }

        void OpenAsServer(TcpClient client, bool isHttps, X509Certificate2 certificate);

        void OpenAsClient(HostConnectionInfo hostConnectionInfo, RemoteCertificateValidationCallback certificateValidationCallback);

        void Close();

        Task<byte[]> ReadAsync();

        void Write(byte[] buffer);

        Task WriteAsync(byte[] buffer);
    }
}
