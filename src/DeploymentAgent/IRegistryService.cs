/*
 * Contract for reading the deployment agent's address, user name and password.
 */
using System;
namespace CA.Core.DeploymentAgent{
    public interface IRegistryService{
        Uri GetDeploymentAgentUri();
        String GetDeploymentAgentUser();
        String GetDeploymentAgentPassword();
    }
}
