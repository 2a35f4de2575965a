namespace CA.Core.DeploymentAgent.Private.Messages
{
    /// <summary>
    /// Helper class for creating the RegistrationMessage.
    /// This is also usefull for integration tests, test services that want to communicate with the DeploymentAgent.
    /// </summary>
    internal class RegistrationMessageCreator : IRegistrationMessageCreator
    {
        private readonly IAcsSecretGenerator secretGenerator;

        public RegistrationMessageCreator(IAcsSecretGenerator secretGenerator)
        {
            this.secretGenerator = secretGenerator;
        }

        /// <summary>
        /// User and password are two separate calls to the generator, so the secret depends on it
        /// returning independent values; nothing here stores them, so the caller must keep the
        /// message to reuse the credentials.
        /// </summary>
        public RegistrationMessage CreateRegistrationMessage(string acsServerFriendlyName)
        {
            var acsUser = secretGenerator.GetRandomString();
            var acsPassword = secretGenerator.GetRandomString();

            return new RegistrationMessage(acsServerFriendlyName, acsUser, acsPassword);
        }

    }
}
