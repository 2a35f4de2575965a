/*
 * Handler contract that opens for an id, certificate, host name and port, and exposes a
 * ConnectionOpened event. It can close one connection, close all connections, or close itself
 * asynchronously.
 */
#nullable enable

using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CA.Core.WebProxy.TcpConnection;

namespace CA.Core.WebProxy.ProxyEndpointListener
{
    public interface IProxyEndpointConnectionHandler
    {
        event EventHandler<ConnectionOpenedEventArgs>? ConnectionOpened;

        string? Address { get; }

        bool TryOpen(Guid id, X509Certificate2 certificate, string hostName, int portNumber);

        Task CloseAsync();

        void CloseAllConnections();

        void CloseConnection(ITcpConnection tcpConnection);
    }
}
