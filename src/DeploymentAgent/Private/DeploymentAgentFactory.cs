/*
 * Builds a DeploymentAgent from the URI, user and password that the registry service returns, and
 * retries while those reads fail. Callers get either a complete agent or, after the last attempt,
 * a DeploymentAgentException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace CA.Core.DeploymentAgent.Private
{
    internal class DeploymentAgentFactory : IDeploymentAgentFactory
    {
        private const int MaximumRetries = 5;

        private readonly IRegistryService registryService;
        private readonly TimeSpan registryDelay = TimeSpan.FromSeconds(10);

        public DeploymentAgentFactory(IRegistryService registryService)
        {
            this.registryService = registryService;
        }

        public async Task<DeploymentAgent> CreateDeploymentAgentAsync(CancellationToken ct)
        {
            var currentTry = 0;

            // The post-increment compares before adding, so the body runs for tries 1 through 5;
            // each failed try, the fifth included, waits 10 s before the loop check.
            while (currentTry++ < MaximumRetries)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    var da = CreateDeploymentAgent();
                    Log.Debug($"Found deployment agent in the registry: {da.DeploymentAgentUri}");
                    return da;
                }
                catch (DeploymentAgentException)
                {
                    // Only DeploymentAgentException counts as retryable; the registry service
                    // raises it for empty values and malformed URIs, and any other exception ends
                    // the loop at once.
                    Log.Debug("Failed to read values from windows registry," + $" this is try {currentTry} of {MaximumRetries}");
                }
                // Because the token is passed here, cancellation ends the wait with an
                // OperationCanceledException instead of starting another try.
                await Task.Delay(registryDelay, ct);
            }

            throw new DeploymentAgentException("Could not retrieve Deployment Agent values from the windows registry!");
        }

        private DeploymentAgent CreateDeploymentAgent()
        {
            var deploymentAgentUri = registryService.GetDeploymentAgentUri();
            var deploymentAgentUser = registryService.GetDeploymentAgentUser();
            var deploymentAgentPassword = registryService.GetDeploymentAgentPassword();

            return new DeploymentAgent(deploymentAgentUri, deploymentAgentUser, deploymentAgentPassword);
        }
    }
}
