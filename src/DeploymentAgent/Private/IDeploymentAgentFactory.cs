/*
 * Internal contract that creates a DeploymentAgent asynchronously and honours a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
namespace CA.Core.DeploymentAgent.Private{
    internal interface IDeploymentAgentFactory{
        Task<DeploymentAgent> CreateDeploymentAgentAsync(CancellationToken ct);
    }
}
