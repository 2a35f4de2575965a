/*
 * Holds fixed per-trip limits of 100 events and 1 MiB of data, and counts how many leading events
 * fit within both limits.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;

namespace CA.Core.Wcf.Private
{
	internal class EventChannelPolicy : IEventChannelPolicy 
	{
		const int DefaultMaxNumberOfEventsPerTrip = 100;
		const int DefaultMaximumEventDataSizePerTrip = 1 * 1024 * 1024;
		public int MaxNumberOfEventsPerTrip
		{
			get { return DefaultMaxNumberOfEventsPerTrip; }
		}

		public int MaximumEventDataSizePerTrip
		{
			get { return DefaultMaximumEventDataSizePerTrip; }
		}

		public int GetNumberOfChunksToSend(IEnumerable<SerializedEvent> availableEvents)
		{
			// Each event alone must fit within one trip's data limit.
			Parameter.Requires(availableEvents.All(ev => ev.DataSize <= MaximumEventDataSizePerTrip));

			return CalculateEventCount(availableEvents);
		}

		int CalculateEventCount(IEnumerable<SerializedEvent> availableEvents)
		{
			int numberOfEvents = 0;
			int totalSize = 0;

			foreach (SerializedEvent availableEvent in availableEvents)
			{
				totalSize += availableEvent.DataSize;
				// The size is added before the check, so the event that overflows is not counted;
				// for example, sizes of 600 KB and 500 KB give a count of 1.
				if (totalSize > MaximumEventDataSizePerTrip || numberOfEvents == MaxNumberOfEventsPerTrip)
					break;

				numberOfEvents++;
			}

			return numberOfEvents;
		}
	}
}
