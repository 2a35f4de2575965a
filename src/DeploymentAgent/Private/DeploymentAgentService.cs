/*
 * Drives two requests to the local deployment agent: registration under a server friendly name,
 * and pushing proxy settings. Each operation first gets the agent's endpoint and credentials from
 * the factory, which may retry the registry for a while. It then builds a message with a creator
 * and posts it through the web client to a fixed API path. Registration also fetches the agent's
 * environment and pairs its frontend URL with the returned token. The proxy update can be made
 * conditional on the installation service reporting the agent as installed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using CA.Core.DeploymentAgent.Installation;
using CA.Core.DeploymentAgent.Private.Messages;

namespace CA.Core.DeploymentAgent.Private
{
    internal class DeploymentAgentService : IDeploymentAgentService
    {
        private readonly IDeploymentAgentFactory deploymentAgentFactory;
        private readonly IRegistrationMessageCreator registrationMessageCreator;
        private readonly IProxyMessageCreator proxyMessageCreator;
        private readonly IDeploymentAgentWebClient webClient;
        private readonly IDeploymentAgentInstallationService installationService;

        public DeploymentAgentService(
            IDeploymentAgentFactory deploymentAgentFactory,
            IRegistrationMessageCreator registrationMessageCreator,
            IProxyMessageCreator proxyMessageCreator,
            IDeploymentAgentWebClient webClient,
            IDeploymentAgentInstallationService installationService)
        {
            this.deploymentAgentFactory = deploymentAgentFactory;
            this.registrationMessageCreator = registrationMessageCreator;
            this.proxyMessageCreator = proxyMessageCreator;
            this.webClient = webClient;
            this.installationService = installationService;
        }

        public async Task<RegistrationUri> RegisterDeploymentAgentAsync(string acsServerFriendlyName, CancellationToken ct)
        {
            var deploymentAgent = await deploymentAgentFactory.CreateDeploymentAgentAsync(ct);
            return await SendRegistrationMessageAsync(deploymentAgent, acsServerFriendlyName, ct);
        }

        public async Task SetProxyAsync(string proxyConfiguration, CancellationToken ct)
        {
            // The factory gets CancellationToken.None, so the registry retries here run to success
            // or failure whatever the caller's token is.
            var deploymentAgent = await deploymentAgentFactory.CreateDeploymentAgentAsync(CancellationToken.None);
            await SendSetProxyMessageAsync(deploymentAgent, proxyConfiguration);
        }

        public async Task SetProxyIfInstalledAsync(string proxyConfiguration)
        {
            // A state other than Installed, or no state within the 30 s timeout, skips the proxy
            // update silently.
            var timeoutNotInstalled = TimeSpan.FromSeconds(30);
            DeploymentAgentState state;

            try
            {
                state = await installationService.GetInstallationStateAsync(timeoutNotInstalled);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Only the Installed state sends the proxy configuration; any other state returns
            // without contacting the agent.
            if (state == DeploymentAgentState.Installed)
                await SetProxyAsync(proxyConfiguration, CancellationToken.None);
        }

        private async Task SendSetProxyMessageAsync(DeploymentAgent deploymentAgent, string proxyConfiguration)
        {
            Log.Debug("Sending proxy configuration to the deployment agent");
            try
            {
                var message = proxyMessageCreator.CreateProxyMessage(proxyConfiguration);
                await webClient.SendToDeploymentAgentAsync(deploymentAgent, message, PrivateDeploymentAgentConstants.ProxyApiPath, CancellationToken.None);
            }
            catch (UriFormatException uriFormatException)
            {
                // A UriFormatException from building the proxy message is rewrapped, so callers
                // see DeploymentAgentException as they do for transport errors.
                throw new DeploymentAgentException("Invalid proxy URI", uriFormatException);
            }
        }

        private async Task<RegistrationUri> SendRegistrationMessageAsync(DeploymentAgent deploymentAgent, string acsServerFriendlyName, CancellationToken ct)
        {
            Log.Debug("Sending registration request to the deployment agent");

            var message = registrationMessageCreator.CreateRegistrationMessage(acsServerFriendlyName);

            // The registration POST is started but not yet awaited, so it runs while the
            // environment GET below completes; both results are needed to build the
            // RegistrationUri.
            var registrationTask = webClient.SendToDeploymentAgentAsync<RegistrationMessage, RegistrationResponse>(
                deploymentAgent, message, PrivateDeploymentAgentConstants.RegistrationApiPath, ct);
            // InventoryFrontendUrl from the environment endpoint becomes
            // RegistrationUri.Environment.
            var environmentResponse = await webClient.GetFromDeploymentAgentAsync<EnvironmentResponse>(deploymentAgent, PrivateDeploymentAgentConstants.EnvironmentApiPath, ct);
            var environment = environmentResponse.InventoryFrontendUrl;
            // Awaiting here rethrows any failure of the registration request, after the
            // environment result has been read.
            var registrationResponse = await registrationTask;

            return new RegistrationUri(environment, registrationResponse.Token);
        }
    }
}
