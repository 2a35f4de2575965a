namespace CA.Core.Wcf
{
    /// <summary>
    /// Defines the valid prefixes that can be used with a binding address.
    /// </summary>
    public static class BindingAddressPrefixes
    {
        /// <summary>
        /// The prefix to use when binding over http.
        /// </summary>
        public const string Http = "http";

        /// <summary>
        /// The prefix to use when binding over net.tcp.
        /// </summary>
        public const string Tcp = "net.tcp";
    }
}
