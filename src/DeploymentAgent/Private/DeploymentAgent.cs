/*
 * Immutable holder for the agent's endpoint URI and credentials; the factory fills it from the
 * registry, and the web client reads it to build each request and its NetworkCredential.
 */
using System;

namespace CA.Core.DeploymentAgent.Private
{
    internal class DeploymentAgent
    {
        public DeploymentAgent(Uri deploymentAgentUri, string deploymentAgentUser, string deploymentAgentPassword)
        {
            DeploymentAgentUri = deploymentAgentUri;
            DeploymentAgentUser = deploymentAgentUser;
            DeploymentAgentPassword = deploymentAgentPassword;
        }

        public Uri DeploymentAgentUri { get; }
        public string DeploymentAgentUser { get; }
        public string DeploymentAgentPassword { get; }
    }
}
