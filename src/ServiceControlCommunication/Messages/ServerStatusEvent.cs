using System;
using CA.Core.ServiceControlCommunication.Private;
using Newtonsoft.Json;

namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// A status event the server sends to the service-control receivers. Read as this type, the
    /// "type" discriminator picks the subtype (StatusEventConverter).
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(StatusEventConverter))]
    public abstract class ServerStatusEvent
    {
        public abstract string CreateLogMessage();

        /// <summary>
        /// The base holds no state, so two events of the same runtime type are equal here; subtypes
        /// add their own fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
