using System.Collections.Generic;

namespace CA.Core.Telemetry
{
   /// <summary>
   /// Defines a track object to send event information internal to the Client Architecture Telemetry Service.
   /// </summary>
   public interface ITrack
   {
      /// <summary>
      /// Sends the event.
      /// </summary>
      /// <param name="category">The category.</param>
      /// <param name="eventName">Name of the event.</param>
      /// <param name="properties">The properties.</param>
      void SendEvent(TrackCategory category, string eventName, IDictionary<string, string> properties = null);
   }
}
