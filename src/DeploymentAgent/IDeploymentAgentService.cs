/*
 * Contract for registering a deployment agent, which returns a RegistrationUri, and for setting
 * its proxy. Only the unconditional proxy setter accepts cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace CA.Core.DeploymentAgent{
    public interface IDeploymentAgentService{
        Task<RegistrationUri> RegisterDeploymentAgentAsync(String acsServerFriendlyName, CancellationToken ct);
        Task SetProxyAsync(String proxyConfiguration, CancellationToken ct);
        Task SetProxyIfInstalledAsync(String proxyConfiguration);
    }
}
