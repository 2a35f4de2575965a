/*
 * Root JSON object whose "acapPackageConf" property holds the package configuration.
 */
using System.Text.Json.Serialization;

namespace CA.Core.Acap.Private.JsonObjects;

internal class AppInfo
{
    [JsonPropertyName("acapPackageConf")]
    public AcapPackageConf AcapPackageConf { get; set; }
}
