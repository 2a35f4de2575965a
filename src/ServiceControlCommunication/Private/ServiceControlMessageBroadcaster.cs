/*
 * Sends status events as single UDP datagrams to the loopback broadcast address, so listeners on
 * the same machine can receive them. Init must run before Send: it connects the client to the
 * chosen port. Send then serializes each event and transmits it to that endpoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Telvonex.Core.Logging;
using CA.Core.ServiceControlCommunication.Messages;

namespace CA.Core.ServiceControlCommunication.Private;

public class ServiceControlMessageBroadcaster : IServiceControlMessageBroadcaster, IDisposable
{
    private readonly UdpClient udpClient = new UdpClient();

    public void Init(int port)
    {
        IPAddress broadcastAddr = IPAddress.Parse("127.255.255.255");
        IPEndPoint endPoint = new IPEndPoint(broadcastAddr, port);
        udpClient.EnableBroadcast = true;
        // For UDP, Connect only records the default remote endpoint. The endpoint-less Send below
        // relies on it and fails if Init was never called.
        udpClient.Connect(endPoint);
        Log.Info("Udp client configured to send to '{0}' on port {1}", broadcastAddr, port);
    }

    public void Send<T>(T obj) where T : ServerStatusEvent
    {
        var bytesToSend = ServiceControlMessageSerializer.ToBytes(obj);
        udpClient.Send(bytesToSend, bytesToSend.Length);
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

            // Disposal is recorded here, so any later Dispose call does nothing.
            disposedValue = true;
        }
    }

    /// <summary>
    /// Releases the UDP client.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
