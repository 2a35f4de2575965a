/*
 * Binds each HTTP config entry's JSON "name" value to HttpCgiPaths.
 */
using System.Text.Json.Serialization;

namespace CA.Core.Acap.Private.JsonObjects;

internal class HttpConfig
{
    [JsonPropertyName("name")]
    public string HttpCgiPaths { get; set; }
}
