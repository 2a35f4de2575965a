/*
 * The command section of plugin metadata. Install, Uninstall, Start, Stop and GetStatus carry
 * JsonRequired, so JSON without them is an error. Backup and GenerateConfigurationSheetContent are
 * optional and null when missing; PluginCommandsConverter then leaves the matching PluginCommand
 * null.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace CA.Core.Plugins
{
	public class PluginMetadataCommands
	{
		public PluginMetadataCommands(PluginMetadataCommand install, PluginMetadataCommand uninstall, PluginMetadataCommand start, PluginMetadataCommand stop,
									  PluginMetadataCommand getStatus, [CanBeNull] PluginMetadataCommand backup, [CanBeNull] PluginMetadataCommand generateConfigurationSheetContent)
		{
			Install = install;
			Uninstall = uninstall;
			Start = start;
			Stop = stop;
			GetStatus = getStatus;
			Backup = backup;
			GenerateConfigurationSheetContent = generateConfigurationSheetContent;
		}

		[JsonRequired]
		public PluginMetadataCommand Install { get; }

		[JsonRequired]
		public PluginMetadataCommand Uninstall { get; }

		[JsonRequired]
		public PluginMetadataCommand Start { get; }

		[JsonRequired]
		public PluginMetadataCommand Stop { get; }

		[JsonRequired]
		public PluginMetadataCommand GetStatus { get; }

		public PluginMetadataCommand Backup { get; }

		public PluginMetadataCommand GenerateConfigurationSheetContent { get; }
	}
}
