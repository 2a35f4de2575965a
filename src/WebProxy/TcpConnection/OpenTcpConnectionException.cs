/*
 * Exception for a connection that could not be opened. Every constructor sets an ErrorCode that
 * cannot change afterwards, and the overloads differ only in whether they pass a message and an
 * inner exception to the base.
 */
using System;

namespace CA.Core.WebProxy.TcpConnection
{
    public class OpenTcpConnectionException : Exception
    {
        public OpenTcpConnectionException(ErrorCode errorCode)
            : base()
        {
            this.ErrorCode = errorCode;
        }

        public OpenTcpConnectionException(string message, ErrorCode errorCode) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public OpenTcpConnectionException(string message, ErrorCode errorCode, Exception inner) : base(message, inner)
        {
            this.ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }
}
