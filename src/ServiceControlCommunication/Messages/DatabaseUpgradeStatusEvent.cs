using System;

namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// Sent about an upgrade of the server database.
    /// </summary>
    [Serializable]
    public class DatabaseUpgradeStatusEvent : ServerStatusEvent
    {
        public override string CreateLogMessage()
        {
            return $"[{nameof(DatabaseUpgradeStatusEvent)}]";
        }

        public override string ToString()
        {
            return CreateLogMessage();
        }
    }
}
