/*
 * Deserialization target for a JSON reply with one optional field, inventory_frontend_url, which
 * Json.NET sets through the constructor parameter of matching name.
 */
using Newtonsoft.Json;

namespace CA.Core.DeploymentAgent.Private.Messages
{
    internal class EnvironmentResponse
    {
        public EnvironmentResponse(string inventoryFrontendUrl)
        {
            InventoryFrontendUrl = inventoryFrontendUrl;
        }

        [JsonProperty(PropertyName = "inventory_frontend_url", Required = Required.Default, Order = 0)]
        public string InventoryFrontendUrl { get; }
    }
}
