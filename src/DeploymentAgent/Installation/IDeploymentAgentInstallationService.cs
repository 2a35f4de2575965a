/*
 * Contract to install, uninstall and query a deployment agent. The state query takes a maximum
 * wait time rather than a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace CA.Core.DeploymentAgent.Installation{
    public interface IDeploymentAgentInstallationService{
        Task InstallDeploymentAgentAsync(CancellationToken ct);
        Task UninstallDeploymentAgentAsync(CancellationToken ct);
        Task<DeploymentAgentState> GetInstallationStateAsync(TimeSpan maxWaitTime);
    }
}
