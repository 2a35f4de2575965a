/*
 * Turns the command section read from plugin metadata into runnable PluginCommands, tagging each
 * with its CommandType. A command with no working directory gets the caller's default. The five
 * required commands are converted directly; Backup and GenerateConfigurationSheetContent stay null
 * when the metadata leaves them out.
 */
namespace CA.Core.Plugins
{
	public static class PluginCommandsConverter
	{
		public static PluginCommands ToPluginCommands(PluginMetadataCommands metadataCommands, string defaultWorkingDirectory)
		{
			return new PluginCommands(
				ToRequiredPluginCommand(
					CommandType.Install, metadataCommands.Install, defaultWorkingDirectory),
				ToRequiredPluginCommand(
					CommandType.Uninstall, metadataCommands.Uninstall, defaultWorkingDirectory),
				ToRequiredPluginCommand(
					CommandType.Start, metadataCommands.Start, defaultWorkingDirectory),
				ToRequiredPluginCommand(
					CommandType.Stop, metadataCommands.Stop, defaultWorkingDirectory),
				ToRequiredPluginCommand(
					CommandType.GetStatus, metadataCommands.GetStatus, defaultWorkingDirectory),
				ToOptionalPluginCommand(
					CommandType.Backup, metadataCommands.Backup, defaultWorkingDirectory),
				ToOptionalPluginCommand(
					CommandType.GenerateConfigurationSheetContent, metadataCommands.GenerateConfigurationSheetContent, defaultWorkingDirectory));
		}

		/// <summary>
		/// A missing optional command yields null instead of a command, which matches the CanBeNull
		/// slots in PluginCommands.
		/// </summary>
		private static PluginCommand ToOptionalPluginCommand(CommandType commandType, PluginMetadataCommand metadataCommand, string defaultWorkingDirectory)
		{
			return metadataCommand != null ? ToRequiredPluginCommand(commandType, metadataCommand, defaultWorkingDirectory) : null;
		}

		/// <summary>
		/// A null metadataCommand makes this throw a NullReferenceException when Executable is
		/// read. Example: WorkingDirectory null with default "C:\p" gives a command that runs in
		/// "C:\p".
		/// </summary>
		private static PluginCommand ToRequiredPluginCommand(CommandType commandType, PluginMetadataCommand metadataCommand, string defaultWorkingDirectory)
		{
			return new PluginCommand(commandType, metadataCommand.Executable,
									 metadataCommand.WorkingDirectory ?? defaultWorkingDirectory, metadataCommand.Arguments);
		}
	}
}
