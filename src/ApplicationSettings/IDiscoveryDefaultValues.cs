namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Defines default values for discovery
    /// </summary>
    public interface IDiscoveryDefaultValues
    {
        /// <summary>
        /// Gets the bonjour port.
        /// </summary>
        /// <returns>Default bonjour port.</returns>
        int DefaultBonjourPort { get; }

        /// <summary>
        /// Gets the bonjour discovery enable state.
        /// </summary>
        bool DefaultUseBonjourDiscovery { get; }

        /// <summary>
        /// Gets the webservices discovery enable state.
        /// </summary>
        bool DefaultUseWebServicesDiscovery { get; }

        /// <summary>
        /// Gets the Onvif discovery enable state.
        /// </summary>
        bool DefaultDiscoverTelvonexOnvifCameras { get; }
    }
}
