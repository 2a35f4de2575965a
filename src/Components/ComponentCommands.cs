using CA.Core.Components.Metadata.Model;
using JetBrains.Annotations;

namespace CA.Core.Components
{
    /// <summary>
    /// Holds the commands of a <see cref="IComponent"/> and provides access to them by <see cref="CommandType"/>.
    /// </summary>
    public class ComponentCommands
    {
        /// <summary>
        /// <para><see cref="ComponentCommands"/> constructor</para>
        /// <para><see cref="ComponentMetadataCommands"/> holds the default values that can be overwritten by other commands.</para>
        /// </summary>
        public ComponentCommands(
            ComponentCommand install,
            ComponentCommand uninstall,
            ComponentCommand start,
            ComponentCommand stop,
            [CanBeNull] ComponentCommand getStatus,
            [CanBeNull] ComponentCommand backup,
            [CanBeNull] ComponentCommand generateConfigurationSheetContent,
            bool useNatsStatus = false)
        {
            // The four lifecycle commands are stored without null checks; the converter is what
            // guarantees they are present.
            this.Install = install;
            this.Uninstall = uninstall;
            this.Start = start;
            this.Stop = stop;
            this.GetStatus = getStatus;
            this.Backup = backup;
            this.GenerateConfigurationSheetContent = generateConfigurationSheetContent;
            // UseNatsStatus defaults to false when the caller omits it.
            this.UseNatsStatus = useNatsStatus;
        }

        /// <summary>
        /// Install <see cref="ComponentCommand"/>
        /// </summary>
        public ComponentCommand Install { get; }

        /// <summary>
        /// Uninstall <see cref="ComponentCommand"/>
        /// </summary>
        public ComponentCommand Uninstall { get; }

        /// <summary>
        /// Start <see cref="ComponentCommand"/>
        /// </summary>
        public ComponentCommand Start { get; }

        /// <summary>
        /// Stop <see cref="ComponentCommand"/>
        /// </summary>
        public ComponentCommand Stop { get; }

        /// <summary>
        /// GetStatus <see cref="ComponentCommand"/>
        /// </summary>
        [CanBeNull]
        public ComponentCommand GetStatus { get; }

        /// <summary>
        /// Backup <see cref="ComponentCommand"/>
        /// </summary>
        [CanBeNull]
        public ComponentCommand Backup { get; }

        /// <summary>
        /// GenerateConfigurationSheetContent <see cref="ComponentCommand"/>
        /// </summary>
        [CanBeNull]
        public ComponentCommand GenerateConfigurationSheetContent { get; }

        /// <summary>
        /// should use nats status
        /// </summary>
        public bool UseNatsStatus { get; }
    }
}
