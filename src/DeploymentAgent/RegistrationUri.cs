/*
 * Result of registration: the agent's inventory frontend URL paired with the token that the
 * registration request returned.
 */
namespace CA.Core.DeploymentAgent
{
    public class RegistrationUri
    {
        public RegistrationUri(string environment, string registrationToken)
        {
            Environment = environment;
            RegistrationToken = registrationToken;
        }

        public string Environment { get; }
        public string RegistrationToken { get; }
    }
}
