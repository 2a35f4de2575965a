/*
 * Error type that the registry reader, the factory and the web client throw; the factory retries
 * only on this type.
 */
namespace CA.Core.DeploymentAgent
{
    using System;

    public class DeploymentAgentException : Exception
    {
        public DeploymentAgentException(string message)
            : base(message)
        {
        }

        public DeploymentAgentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
