/*
 * Declares turning one event into serialized chunks, and turning a list of such chunks back into
 * event objects.
 */
using System;
using System.Collections.Generic;
using Telvonex.Core.Contracts;

namespace CA.Core.Wcf
{
	public interface IEventSerializer
	{
		IEnumerable<SerializedEvent> SerializeEvent(EventArgs eventArgs, Type knownSubtype = null);
		IList<object> DeserializeEvents(IList<SerializedEvent> serializedEvents);
	}
}
