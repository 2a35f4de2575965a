/*
 * Groups the commands a component declares. Unlike the other metadata types it has no class-level
 * ItemRequired, so only the four JsonRequired commands must be present and non-null; the rest may
 * be missing.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace CA.Core.Components
{
    public class ComponentMetadataCommands
    {
        public ComponentMetadataCommands(
            ComponentMetadataCommand install,
            ComponentMetadataCommand uninstall,
            ComponentMetadataCommand start,
            ComponentMetadataCommand stop,
            [CanBeNull] ComponentMetadataCommand getStatus,
            [CanBeNull] ComponentMetadataCommand backup,
            [CanBeNull] ComponentMetadataCommand generateConfigurationSheetContent,
            bool useNatsStatus = false)
        {
            Install = install;
            Uninstall = uninstall;
            Start = start;
            Stop = stop;
            GetStatus = getStatus;
            Backup = backup;
            GenerateConfigurationSheetContent = generateConfigurationSheetContent;
            UseNatsStatus = useNatsStatus;
        }

        [JsonRequired]
        public ComponentMetadataCommand Install { get; }

        [JsonRequired]
        public ComponentMetadataCommand Uninstall { get; }

        [JsonRequired]
        public ComponentMetadataCommand Start { get; }

        [JsonRequired]
        public ComponentMetadataCommand Stop { get; }

        /// <summary>
        /// May be omitted only when UseNatsStatus is true; ComponentMetadataParser rejects metadata
        /// lacking both.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [CanBeNull]
        public ComponentMetadataCommand GetStatus { get; }

        /// <summary>
        /// With no attribute, Backup and GenerateConfigurationSheetContent are optional and null
        /// when absent.
        /// </summary>
        public ComponentMetadataCommand Backup { get; }
        public ComponentMetadataCommand GenerateConfigurationSheetContent { get; }

        /// <summary>
        /// An absent key gives false, matching the constructor's default.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public bool UseNatsStatus { get; }
    }
}
