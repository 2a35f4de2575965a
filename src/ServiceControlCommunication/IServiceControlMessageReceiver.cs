using System.Threading.Tasks;
using CA.Core.ServiceControlCommunication.Messages;

namespace CA.Core.ServiceControlCommunication;

/// <summary>
/// Receives server status events on a loopback port that several receivers may share.
/// </summary>
public interface IServiceControlMessageReceiver
{
    void BindPort(int port);

    /// <summary>
    /// Null when nothing readable arrived.
    /// </summary>
    Task<ServerStatusEvent> ReceiveAsync();
}
