/*
 * Works out the per-plugin data and installation folders under the configured base locations.
 */
using System.IO;
using CA.Core.ApplicationSettings;

namespace CA.Core.Plugins.Private
{
	internal class SharedPluginPaths : ISharedPluginPaths
	{
		private readonly ILocations locations;

		public SharedPluginPaths(ILocations locations)
		{
			this.locations = locations;
		}

		public string GetPluginDataPath(PluginContext pluginContext)
		{
			// The data folder uses only the name, so every version of a plugin shares it; a null
			// name falls back to the base data path itself.
			return Path.Combine(locations.PluginDataPath, pluginContext.PluginName ?? "");
		}

		public string GetPluginInstallationPath(PluginContext pluginContext)
		{
			// Example: plugin "Foo" version 1.2.0 installs under "<base>\Foo 1.2.0", so each
			// version gets its own folder.
			return Path.Combine(locations.PluginInstallationPath,
				$"{pluginContext.PluginName} {pluginContext.PluginVersion}");
		}
	}
}
