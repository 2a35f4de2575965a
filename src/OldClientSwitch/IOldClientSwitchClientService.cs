using System.Threading;
using System.Threading.Tasks;
using Telvonex.Remoting.Client;

namespace CA.Core.OldClientSwitch;

/// <summary>
/// Connects to an old server over the legacy remoting protocol (TCP, TLS with a client certificate,
/// Windows authentication, handshake).
/// </summary>
public interface IOldClientSwitchClientService
{
    Task<IClientSwitchConnection> ConnectToOldRemotingProtocolAsync(RemoteUri uri, CancellationToken ct);
}
