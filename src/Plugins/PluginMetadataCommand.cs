/*
 * One command entry from plugin metadata. Executable must be present in the JSON; WorkingDirectory
 * and Arguments may be left out and are then null.
 */
using Newtonsoft.Json;

namespace CA.Core.Plugins
{
	[JsonObject(ItemRequired = Required.Always)]
	public class PluginMetadataCommand
	{
		public PluginMetadataCommand(string executable, string workingDirectory, string arguments)
		{
			Executable = executable;
			WorkingDirectory = workingDirectory;
			Arguments = arguments;
		}

		public string Executable { get; }

		[JsonProperty(Required = Required.Default)]
		public string WorkingDirectory { get; }

		[JsonProperty(Required = Required.Default)]
		public string Arguments { get; }
	}
}
