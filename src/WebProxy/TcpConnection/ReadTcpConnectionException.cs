/*
 * Exception for a failed connection read that carries only a message.
 */
using System;

namespace CA.Core.WebProxy.TcpConnection
{
    public class ReadTcpConnectionException : Exception
    {
        public ReadTcpConnectionException(string message)
            : base(message) { }
    }
}
