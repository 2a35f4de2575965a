/*
 * Binds the JSON "setup" and "configuration" objects of a package configuration.
 */
using System.Text.Json.Serialization;

namespace CA.Core.Acap.Private.JsonObjects;

internal class AcapPackageConf
{
    [JsonPropertyName("setup")]
    public AcapSetup AcapSetup { get; set; }

    [JsonPropertyName("configuration")]
    public AcapConfiguration AcapConfiguration { get; set; }
}
