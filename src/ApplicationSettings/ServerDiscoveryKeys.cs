namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// NB! These keys is related to Bonjour. Thus, they cannot be longer that 16 characters. 
    /// </summary>
    public static class ServerDiscoveryKeys
    {
        /// <summary>
        /// Server name (for example "App Data Server 1"). This value is created during installation or on server start.
        /// </summary>
        public static string MdnsPropertyKeyServerName => "srv-name";
        /// <summary>
        /// Protocol version (for example "1.11.0.0"). This value is set during installation or after a reinstall.
        /// </summary>
        public static string MdnsPropertyKeyProtocolVersion => "prot-ver";

        /// <summary>
        /// Product version (for example "1.0.0.335"). This value is set when the service starts.
        /// </summary>
        public static string MdnsPropertyKeyProductVersion => "prod-ver";

        /// <summary>
        /// This property identifies the server. The value needs to be identical for all services from a server, for example the Site Manager service and the web service. A GUID value is used.
        /// </summary>
        public static string MdnsPropertyKeyServerId => "srv-id";

        /// <summary>
        /// This property identifies the inventory using the same instance of the Site Manager service. This value will change at backup restore. A GUID value is used.
        /// </summary>
        public static string MdnsPropertyKeyInventoryId => "inv-id";

        /// <summary>
        /// For use with reverse proxy. This port is used internally.
        /// </summary>
        public static string MdnsPropertyKeyReverseProxyPortInternal => "port-bck";
    }
}
