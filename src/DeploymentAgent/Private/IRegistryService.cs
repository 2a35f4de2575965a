/*
 * Internal contract that supplies the deployment agent's endpoint Uri, user and password.
 */
using System;

namespace CA.Core.DeploymentAgent.Private
{
	internal interface IRegistryService
	{
		Uri GetDeploymentAgentUri();
		string GetDeploymentAgentUser();
		string GetDeploymentAgentPassword();
	}
}
