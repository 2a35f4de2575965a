namespace CA.Core.ServerDiscovery
{
    /// <summary>
    /// Provides constant names related to service discovery.
    /// </summary>
    public static class ServerDiscoveryNames
    {
        /// <summary>
        /// Gets the name of the mDNS service - used in the publishing, when the type is used by library itself.
        /// </summary>
        public static readonly string MdnsServiceNameInternal = "acsp-server";

        /// <summary>
        /// Gets the name of the mdns service - used in discovering by the user of library, when the type should conform mDNS standard.
        /// </summary>
        public static readonly string MdnsServiceNameFull = "_" + MdnsServiceNameInternal + "._tcp";

        /// <summary>
        /// Gets the name of the property which denotes the server name.
        /// </summary>
        public static readonly string MdnsPropertyKeyServerName = "srv-name";
        /// <summary>
        /// Gets the name of the property which denotes the version of the protocol.
        /// </summary>
        public static readonly string MdnsPropertyKeyProtocolVersion = "prot-ver";
        /// <summary>
        /// Gets the name of the property which denotes the version of the product.
        /// </summary>
        public static readonly string MdnsPropertyKeyProductVersion = "prod-ver";
        /// <summary>
        /// Gets the name of the property which denotes the server id.
        /// </summary>
        public static readonly string MdnsPropertyKeyServerId = "srv-id";
    }
}
