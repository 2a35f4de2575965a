using System.Web.Security;

namespace CA.Core.DeploymentAgent.Private
{
    /// <summary>
    /// Produces 16-character passwords with zero required non-alphanumeric characters and no ':',
    /// which separates user and password in the registration secret.
    /// </summary>
    public class AcsSecretGenerator : IAcsSecretGenerator
    {
        private readonly int stringLength = 16;

        public string GetRandomString()
        {
            string value;
            do value = Membership.GeneratePassword(stringLength, numberOfNonAlphanumericCharacters: 0);
            while (value.Contains(':'));
            return value;
        }
    }
}
