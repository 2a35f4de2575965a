/*
 * Builds a ComponentCommands set from metadata by turning each metadata command into a
 * ComponentCommand whose working directory falls back to a shared default. Install, uninstall,
 * start and stop go through the required path. Get-status, backup and configuration-sheet
 * generation go through the optional path, which yields null when the metadata leaves them out.
 */
using CA.Core.Components.Metadata.Model;

namespace CA.Core.Components
{
    /// <summary>
    /// Component command converter implementation.
    /// </summary>
    public static class ComponentCommandsConverter
    {
        public static ComponentCommands ToComponentCommands(ComponentMetadataCommands metadataCommands, string defaultWorkingDirectory)
        {
            return new ComponentCommands(
                ToRequiredComponentCommand(CommandType.Install, metadataCommands.Install, defaultWorkingDirectory),
                ToRequiredComponentCommand(CommandType.Uninstall, metadataCommands.Uninstall, defaultWorkingDirectory),
                ToRequiredComponentCommand(CommandType.Start, metadataCommands.Start, defaultWorkingDirectory),
                ToRequiredComponentCommand(CommandType.Stop, metadataCommands.Stop, defaultWorkingDirectory),
                ToOptionalComponentCommand(CommandType.GetStatus, metadataCommands.GetStatus, defaultWorkingDirectory),
                ToOptionalComponentCommand(CommandType.Backup, metadataCommands.Backup, defaultWorkingDirectory),
                ToOptionalComponentCommand(
                    CommandType.GenerateConfigurationSheetContent,
                    metadataCommands.GenerateConfigurationSheetContent,
                    defaultWorkingDirectory),
                metadataCommands.UseNatsStatus);
        }

        private static ComponentCommand ToOptionalComponentCommand(
            CommandType commandType,
            ComponentMetadataCommand metadataCommand,
            string defaultWorkingDirectory)
        {
            // Only a missing optional command becomes null; a present one is converted exactly
            // like a required one.
            if (metadataCommand != null)
            {
                return ToRequiredComponentCommand(commandType, metadataCommand, defaultWorkingDirectory);
            }

            return null;
        }

        /// <summary>
        /// Expects a non-null metadata command, because its properties are read without a check. A
        /// null Executable, or a working directory that is still null after the fallback, is
        /// rejected by the ComponentCommand constructor's assertions.
        /// </summary>
        private static ComponentCommand ToRequiredComponentCommand(
            CommandType commandType,
            ComponentMetadataCommand metadataCommand,
            string defaultWorkingDirectory)
        {
            // For example, a metadata WorkingDirectory of null with default "bin" gives "bin". An
            // empty string is kept, because ?? replaces only null.
            var workingDirectory = metadataCommand.WorkingDirectory ?? defaultWorkingDirectory;
            return new ComponentCommand(
                commandType,
                metadataCommand.Executable,
                workingDirectory,
                metadataCommand.Arguments);
        }
    }
}
