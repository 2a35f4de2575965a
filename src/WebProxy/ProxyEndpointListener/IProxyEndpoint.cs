/*
 * Endpoint contract with an id, an authorization key, a nullable address, a TryOpen on a port and
 * an asynchronous close.
 */
#nullable enable

using System;
using System.Threading.Tasks;

namespace CA.Core.WebProxy.ProxyEndpointListener
{
    public interface IProxyEndpoint
    {
        Guid Id { get; }

        string? Address { get; }

        Guid AuthorizationKey { get; }

        bool TryOpen(int portNumber = 0);

        Task CloseAsync();
    }
}
