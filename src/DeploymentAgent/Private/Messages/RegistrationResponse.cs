/*
 * Deserialization target for a registration reply with optional token and identity fields, which
 * Json.NET sets through the constructor parameters of matching names.
 */
using Newtonsoft.Json;

namespace CA.Core.DeploymentAgent.Private.Messages
{
    internal class RegistrationResponse
    {
        public RegistrationResponse(string token, string identity)
        {
            Token = token;
            Identity = identity;
        }

        [JsonProperty(PropertyName = "token", Required = Required.Default, Order = 0)]
        public string Token { get; }
        [JsonProperty(PropertyName = "identity", Required = Required.Default, Order = 0)]
        public string Identity { get; }
    }
}
