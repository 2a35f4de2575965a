/*
 * One system-report entry from plugin metadata: a directory and a pattern to match files in it,
 * both required. OutputDirectory is optional and null when absent.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace CA.Core.Plugins
{
	[JsonObject(ItemRequired = Required.Always)]
	public class PluginMetadataSystemReportFile
	{
		public PluginMetadataSystemReportFile(string directory, Regex regex, string outputDirectory)
		{
			Directory = directory;
			Regex = regex;
			OutputDirectory = outputDirectory;
		}

		public string Directory { get; }

		public Regex Regex { get; }

		[JsonProperty(Required = Required.Default)]
		public string OutputDirectory { get; }
	}
}
