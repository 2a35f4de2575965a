/*
 * Converts status events to and from UTF-8 JSON bytes, the payload format shared by the UDP
 * broadcaster and receiver.
 */
using System.Text;
using CA.Core.ServiceControlCommunication.Messages;
using Newtonsoft.Json;

namespace CA.Core.ServiceControlCommunication.Private;

internal static class ServiceControlMessageSerializer
{
	internal static ServerStatusEvent? FromBytes(byte[] bytes)
	{
		string stringified = Encoding.UTF8.GetString(bytes);
		// The text is deserialized against the base type; a JSON literal null yields null.
		return JsonConvert.DeserializeObject<ServerStatusEvent>(stringified);
	}

	internal static byte[] ToBytes<T>(T obj) where T: ServerStatusEvent
	{
		var stringified = JsonConvert.SerializeObject(obj);
		return Encoding.UTF8.GetBytes(stringified);
	}
}
