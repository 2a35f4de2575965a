/*
 * Listens on a loopback UDP port and turns each incoming datagram into a ServerStatusEvent.
 * BindPort must be called before ReceiveAsync. Each ReceiveAsync call awaits exactly one datagram.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CA.Core.ServiceControlCommunication.Messages;

namespace CA.Core.ServiceControlCommunication.Private;

internal class ServiceControlMessageReceiver : IServiceControlMessageReceiver, IDisposable
{
    private readonly UdpClient udpClient = new UdpClient();


    public void BindPort(int port)
    {
        // Both reuse options are set before Bind so that several receivers can bind the same port
        // at once.
        udpClient.ExclusiveAddressUse = false;
        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udpClient.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
    }

    public async Task<ServerStatusEvent?> ReceiveAsync()
    {
        try
        {
            var receiveResult = await udpClient.ReceiveAsync();
            return ServiceControlMessageSerializer.FromBytes(receiveResult.Buffer);
        }
        catch (Exception ex) when (ex.IsNotFatal())
        {
            // A receive or deserialization error that IsNotFatal accepts comes back as null rather
            // than an exception, so callers must check for null.
            return null;
        }
    }   

    #region IDisposable Support

    private bool disposedValue = false; // To detect redundant calls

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
    }

    #endregion
}
