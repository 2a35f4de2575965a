using System.Collections.Generic;

namespace CA.Core.Wcf
{
	public interface IEventChannelPolicy
	{
		int MaxNumberOfEventsPerTrip { get; }

		/// <summary>
		/// Gets the maximum event data size.
		/// </summary>
		int MaximumEventDataSizePerTrip { get; }

		/// <summary>
		/// Returns how many events from the front fit one trip.
		/// </summary>
		int GetNumberOfChunksToSend(IEnumerable<SerializedEvent> availableEvents);
	}
}
