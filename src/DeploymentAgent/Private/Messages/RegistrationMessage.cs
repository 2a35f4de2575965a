using Newtonsoft.Json;

namespace CA.Core.DeploymentAgent.Private.Messages
{
    /// <summary>
    /// Registration message that we send to the Deployment Agent when we register.
    /// The registration message needs to be in a specific format to work.
    /// 
    /// An example message that works:
    /// { "name": "server-01", "secret": "user:password" }
    /// </summary>
    internal class RegistrationMessage
    {
        public RegistrationMessage(string acsServerName, string acsUser, string acsPassword)
        {
            Name = acsServerName;
            // The secret is the user and password joined by a single colon, for example "abc" and
            // "xyz" give "abc:xyz"; a colon inside the user would make the split ambiguous.
            Secret = acsUser+":"+acsPassword;
        }

        [JsonProperty("name")]
        public string Name { get; }
        [JsonProperty("secret")]
        public string Secret { get; }
    }
}
