using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model
{
    /// <summary>
    ///     Represents the various commands that can be executed to manage a component on a remote machine.
    /// </summary>
    public record ComponentMetadataCommands
    (
        /// <summary>
        ///     The command to install the component.
        /// </summary>
        [property: JsonRequired]
        ComponentMetadataCommand Install,
        
        /// <summary>
        ///     The command to uninstall the component.
        /// </summary>
        [property: JsonRequired]
        ComponentMetadataCommand Uninstall,
        
        /// <summary>
        ///     The command to start the component.
        /// </summary>
        [property: JsonRequired]
        ComponentMetadataCommand Start,

        /// <summary>
        ///     The command to stop the component.
        /// </summary>
        [property: JsonRequired]
        ComponentMetadataCommand Stop,
        
        /// <summary>
        ///     The command to retrieve the status of the component.
        /// </summary>
        [property: CanBeNull]
        ComponentMetadataCommand? GetStatus,
        
        /// <summary>
        ///     The command to backup the component.
        /// </summary>
        [property: CanBeNull]
        ComponentMetadataCommand? Backup,
        
        /// <summary>
        ///     The command to generate the configuration sheet content. 
        /// </summary>
        [property: CanBeNull]
        ComponentMetadataCommand? GenerateConfigurationSheetContent,

        /// <summary>
        ///    Whether to use NATS to get the status of the component instead of the file-based RemoteStatusTracking.
        /// </summary>
        bool UseNatsStatus = false
    );
}
