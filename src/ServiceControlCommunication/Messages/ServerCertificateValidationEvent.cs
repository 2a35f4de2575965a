using System;
using CA.Core.Text;
using Newtonsoft.Json;

namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// Sent when the validity of the server certificate is checked.
    /// </summary>
    [Serializable]
    public class ServerCertificateValidationEvent : ServerStatusEvent
    {
        [JsonProperty]
        public ServerCertificateValidityState ValidityState { get; set; }

        public override string CreateLogMessage()
        {
            return Txt.I($"[{nameof(ServerCertificateValidationEvent)}: {nameof(ValidityState)}={ValidityState}]");
        }

        public override string ToString()
        {
            return CreateLogMessage();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ValidityState == ((ServerCertificateValidationEvent)obj).ValidityState;
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() * 397) ^ ValidityState.GetHashCode();
        }
    }
}
