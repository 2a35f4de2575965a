/*
 * Enumerates the three installation states that a deployment agent can be in.
 */
namespace CA.Core.DeploymentAgent{
    public enum DeploymentAgentState{
        Installed,
        NotInstalled,
        ExternallyInstalled
    }
}
