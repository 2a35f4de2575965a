using System;

namespace CA.Core.ServiceControlCommunication.Messages
{
    /// <summary>
    /// Sent when the server finds its incoming ports blocked.
    /// </summary>
    [Serializable]
    public class IncomingPortsBlockedStatusEvent : ServerStatusEvent
    {
        public override string CreateLogMessage()
        {
            return $"[{nameof(IncomingPortsBlockedStatusEvent)}]";
        }

        public override string ToString()
        {
            return CreateLogMessage();
        }
    }
}
