/*
 * Maps the JSON setup object onto strings: app name, architecture, friendly name, app id and
 * version. All of them stay raw text, including architecture.
 */
using System.Text.Json.Serialization;

namespace CA.Core.Acap.Private.JsonObjects;

internal class AcapSetup
{
    [JsonPropertyName("appName")]
    public string AppName { get; set; }

    [JsonPropertyName("architecture")]
    public string Architecture { get; set; }

    [JsonPropertyName("friendlyName")]
    public string FriendlyName { get; set; }

    [JsonPropertyName("appId")]
    public string ApplicationId { get; set; }

    [JsonPropertyName("version")]
    public string Version { get; set; }
}
