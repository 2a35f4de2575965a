/*
 * Event data carrying the ITcpConnection that was just opened; it is set once in the constructor
 * and cannot be replaced afterwards.
 */
using System;
using CA.Core.WebProxy.TcpConnection;

namespace CA.Core.WebProxy.ProxyEndpointListener
{
    public class ConnectionOpenedEventArgs : EventArgs
    {
        public ConnectionOpenedEventArgs(ITcpConnection connection)
        {
            this.Connection = connection;
        }

        public ITcpConnection Connection { get; private set; }
    }
}
