/*
 * Describes one command to run: Executable is a required, non-null JSON key, while
 * WorkingDirectory and Arguments may be absent or null; Newtonsoft fills all three through the
 * constructor.
 */
using Newtonsoft.Json;

namespace CA.Core.Components
{
    [JsonObject(ItemRequired = Required.Always)]
    public class ComponentMetadataCommand
    {
        public ComponentMetadataCommand(string executable, string workingDirectory, string arguments)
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
