/*
 * Uses every default from the base settings, unchanged, under the default-settings interface.
 */
namespace CA.Core.Plugins.Private
{
	internal sealed class PluginCommandExecutorDefaultSettings : PluginCommandExecutorBaseSettings, IPluginCommandExecutorDefaultSettings
	{
	}
}
