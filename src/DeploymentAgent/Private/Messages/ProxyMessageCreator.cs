/*
 * Parses a proxy setting into a ProxyMessage; a string that is not an absolute URI makes the Uri
 * constructor throw.
 */
using System;

namespace CA.Core.DeploymentAgent.Private.Messages
{
    internal class ProxyMessageCreator : IProxyMessageCreator
    {
        public ProxyMessage CreateProxyMessage(string proxyConfiguration)
        {
            return new ProxyMessage(new Uri(proxyConfiguration));
        }
    }
}
