/*
 * Identifies a plugin by name and version for path and environment lookups. The name must not be
 * blank and the version must not be null.
 */
using System;
using Telvonex.Core.Contracts;

namespace CA.Core.Plugins
{
	public class PluginContext
	{
		public PluginContext(string pluginName, Version pluginVersion)
		{
			Parameter.RequiresNotNullOrWhiteSpace(pluginName);
			Parameter.RequiresNotNull(pluginVersion);

			PluginName = pluginName;
			PluginVersion = pluginVersion;
		}

		public string PluginName { get; }

		public Version PluginVersion { get; }
	}
}
