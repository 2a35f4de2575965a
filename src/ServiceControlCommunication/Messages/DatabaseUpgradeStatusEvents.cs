using System;

namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// Sent about the upgrades of the server databases.
    /// </summary>
    [Serializable]
    public class DatabaseUpgradeStatusEvents : ServerStatusEvent
    {
        public override string CreateLogMessage()
        {
            return $"[{nameof(DatabaseUpgradeStatusEvents)}]";
        }

        public override string ToString()
        {
            return CreateLogMessage();
        }
    }
}
