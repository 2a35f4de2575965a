/*
 * Internal contract that builds a ProxyMessage from a proxy configuration string.
 */
namespace CA.Core.DeploymentAgent.Private.Messages{
    internal interface IProxyMessageCreator{
        ProxyMessage CreateProxyMessage(string proxyConfiguration);
    }
}
