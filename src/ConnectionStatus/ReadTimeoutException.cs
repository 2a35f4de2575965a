/*
 * Signals a read that timed out as an IOException, so handlers that catch IOException also catch
 * it.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

namespace CA.Core.ConnectionStatus
{
    [Serializable]
    public class ReadTimeoutException : IOException
    {
        public ReadTimeoutException() { }

        public ReadTimeoutException(string message)
            : base(message) { }

        public ReadTimeoutException(string message, Exception inner)
            : base(message, inner) { }

        /// <summary>
        /// Deserialization constructor, used when this [Serializable] exception is rebuilt from
        /// serialized data.
        /// </summary>
        protected ReadTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
