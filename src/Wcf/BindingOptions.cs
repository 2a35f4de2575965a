using System;

namespace CA.Core.Wcf
{
    /// <summary>
    /// Options that will define how to host a binding.
    /// </summary>
    public class BindingOptions
    {
        /// <summary>
        /// Gets or sets the type of protocol for this binding.
        /// </summary>
        public ProtocolType ProtocolType { get; set; }

        /// <summary>
        /// Gets or sets the max timeout for sending data.
        /// Leave null to keep default.
        /// </summary>
        public TimeSpan? SendTimeout { get; set; }

        /// <summary>
        /// Gets or sets the max timeout for receiving data.
        /// Leave null to keep default.
        /// </summary>
        public TimeSpan? ReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets the max timeout for sessions that haven't received data yet.
        /// Leave null to keep default.
        /// </summary>
        public TimeSpan? InactivityTimeout { get; set; }

        /// <summary>
        /// Gets or sets the max timeout for the connection.
        /// Leave null to keep default.
        /// </summary>
        public TimeSpan? OpenTimeout { get; set; }

        /// <summary>
        /// Gets or sets the max timeout for closing the connection.
        /// Leave null to keep default.
        /// </summary>
        public TimeSpan? CloseTimeout { get; set; }

        /// <summary>
        /// Gets or sets the max array size.
        /// </summary>
        public int ReaderQuotasMaxArrayLength { get; set; }

        /// <summary>
        /// Gets or sets the max depth of message.
        /// </summary>
        public int ReaderQuotasMaxDepth { get; set; }

        /// <summary>
        /// Gets or sets the max number of items of serialization contexts.
        /// </summary>
        public int SerializerMaxItemsInObjectGraph { get; set; }
    }
}
