using CA.Core.ServiceControlCommunication.Messages;

namespace CA.Core.ServiceControlCommunication;

/// <summary>
/// Sends server status events to the service-control receivers on this machine.
/// </summary>
public interface IServiceControlMessageBroadcaster
{
    /// <summary>
    /// Sets the port; must run before Send.
    /// </summary>
    void Init(int port);

    void Send<T>(T obj) where T : ServerStatusEvent;
}
