using Telvonex.Core.Contracts;

namespace CA.Core.Wcf
{
    /// <summary>
    /// Defines a serialized event.
    /// </summary>
    public class SerializedEvent
    {
        private readonly byte[] data;

        /// <summary>
        /// Creates a new instance of <see cref="SerializedEvent"/>.
        /// </summary>
        public SerializedEvent(string typeName, string knownSubtypeName, byte[] data)
        {
            Parameter.RequiresNotNullOrWhiteSpace(typeName);
            Parameter.RequiresNotNull(data);

            this.data = data;
            TypeName = typeName;
            KnownSubtypeName = knownSubtypeName;
        }

        /// <summary>
        /// Gets or sets the type of the data when it was serialized.
        /// </summary>
        public string TypeName { get; private set; }

        /// <summary>
        /// Gets or sets the name of the known subtype when it was serialized.
        /// May be null.
        /// </summary>
        public string KnownSubtypeName { get; private set; }

        /// <summary>
        /// Gets the size in bytes of the serialized data.
        /// </summary>
        public int DataSize { get { return data.Length; } }

        /// <summary>
        /// Gets or sets whether this chunk is the last.
        /// </summary>
        public bool IsLastChunk { get; set; }

        /// <summary>
        /// Returns the serialized data.
        /// </summary>
        public byte[] GetData()
        {
            return data;
        }
    }
}
