/*
 * Pairs a directory with a Regex, both required non-null JSON keys, plus an optional output
 * directory; Newtonsoft builds it through the constructor, matching keys to parameter names.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace CA.Core.Components
{
    [JsonObject(ItemRequired = Required.Always)]
    public class ComponentMetadataSystemReportFile
    {
        public ComponentMetadataSystemReportFile(string directory, Regex regex, string outputDirectory)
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
