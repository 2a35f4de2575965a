/*
 * JSON message with a single "proxy" field that holds the proxy address as a Uri.
 */
using System;
using Newtonsoft.Json;

namespace CA.Core.DeploymentAgent.Private.Messages
{
    public class ProxyMessage
    {
        public ProxyMessage(Uri proxy)
        {
            Proxy = proxy;
        }

        [JsonProperty("proxy")]
        public Uri Proxy { get; }
    }
}
