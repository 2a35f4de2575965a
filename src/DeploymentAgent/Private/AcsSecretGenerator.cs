using System.Web.Security;

namespace CA.Core.DeploymentAgent.Private
{
    /// <summary>
    /// Produces 16-character passwords with zero required non-alphanumeric characters.
    /// </summary>
    public class AcsSecretGenerator : IAcsSecretGenerator
    {
        private readonly int stringLength = 16;
        public string GetRandomString() => Membership.GeneratePassword(stringLength, numberOfNonAlphanumericCharacters: 0);
    }
}
