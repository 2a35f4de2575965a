/*
 * Holds a tenant ID, client ID and client secret, each possibly null, mapped to camel-case JSON
 * property names.
 */
using System.Text.Json.Serialization;

namespace CA.Core.ApplicationSettings;

public sealed class EntraConfigurationFile
{
    [JsonPropertyName("tenantId")]
    public string? TenantId { get; set; }

    [JsonPropertyName("clientId")]
    public string? ClientId { get; set; }

    [JsonPropertyName("clientSecret")]
    public string? ClientSecret { get; set; }
}
