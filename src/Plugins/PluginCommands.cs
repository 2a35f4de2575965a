/*
 * Groups the seven lifecycle commands of one plugin. Install, uninstall, start, stop and status
 * are expected, while Backup and GenerateConfigurationSheetContent are marked CanBeNull because a
 * plugin may not offer them. The constructor stores what it is given without checks.
 */
using JetBrains.Annotations;

namespace CA.Core.Plugins
{
	public class PluginCommands
	{
		public PluginCommands(PluginCommand install, PluginCommand uninstall, PluginCommand start, PluginCommand stop,
							  PluginCommand getStatus, [CanBeNull] PluginCommand backup,
							  [CanBeNull] PluginCommand generateConfigurationSheetContent)
		{
			Install = install;
			Uninstall = uninstall;
			Start = start;
			Stop = stop;
			GetStatus = getStatus;
			Backup = backup;
			GenerateConfigurationSheetContent = generateConfigurationSheetContent;
		}

		public PluginCommand Install { get; }

		public PluginCommand Uninstall { get; }

		public PluginCommand Start { get; }

		public PluginCommand Stop { get; }

		public PluginCommand GetStatus { get; }

		[CanBeNull]
		public PluginCommand Backup { get; }

		[CanBeNull]
		public PluginCommand GenerateConfigurationSheetContent { get; }
	}
}
