/*
 * Binds the JSON "httpConfig" array inside the configuration object.
 */
using System.Text.Json.Serialization;

namespace CA.Core.Acap.Private.JsonObjects;

internal class AcapConfiguration
{
    [JsonPropertyName("httpConfig")]
    public HttpConfig[] HttpConfig { get; set; }
}
