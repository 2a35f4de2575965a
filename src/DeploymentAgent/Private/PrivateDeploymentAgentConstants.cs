/*
 * Relative paths appended to the agent's base URI for the proxy, registration and environment
 * calls.
 */
namespace CA.Core.DeploymentAgent.Private
{
    internal class PrivateDeploymentAgentConstants
    {
        public static string ProxyApiPath { get; } = "proxy";
        public static string RegistrationApiPath { get; } = "registration";
        public static string EnvironmentApiPath { get; } = "environment";
    }
}
