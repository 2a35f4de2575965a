/*
 * Converts events to and from data-contract XML split into chunks no larger than the policy's
 * per-trip size. SerializeEvent stores the event's assembly-qualified type name and optional known
 * subtype in every chunk and flags the last one. DeserializeEvents joins chunk data up to that
 * flag and rebuilds the object from the stored names. Serializer failures are logged, then either
 * break into an attached debugger or are rethrown.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using Telvonex.Core.Logging;
using CA.Core.Threading;

namespace CA.Core.Wcf.Private
{
	internal class EventSerializer : IEventSerializer
	{
		readonly int dataChunkSize;

		public EventSerializer(IEventChannelPolicy eventChannelPolicy)
		{
			// Because the chunk size comes from the policy's per-trip data limit, no chunk is
			// larger than one trip allows.
			dataChunkSize = eventChannelPolicy.MaximumEventDataSizePerTrip;
		}

		public IEnumerable<SerializedEvent> SerializeEvent(EventArgs eventArgs, Type knownSubtype = null)
		{
			IList<SerializedEvent> serializedEvents = new List<SerializedEvent>();

			try
			{
				string typeName = eventArgs.GetType().AssemblyQualifiedName;
				string knownSubTypeName = null;
				Type[] knownSubTypes = new Type[0];
				if (knownSubtype != null)
				{
					knownSubTypeName = knownSubtype.AssemblyQualifiedName;
					knownSubTypes = new[] { knownSubtype };
				}

				byte[] serializedData = Serialize(eventArgs, knownSubTypes);
				IEnumerable<byte[]> dataChunks = ToChunks(serializedData);

				foreach (byte[] dataChunk in dataChunks)
					serializedEvents.Add(new SerializedEvent(typeName, knownSubTypeName, dataChunk));

				// Only the final chunk is flagged; DeserializeEvents uses the flag to find where
				// this event's bytes end.
				serializedEvents.Last().IsLastChunk = true;
			}
			catch (InvalidDataContractException ex)
			{
				// With a debugger attached, execution resumes after the break and the list built
				// so far is returned, which is empty when Serialize threw.
				BreakIfDebugging(ex);
			}
			catch (SerializationException ex)
			{
				BreakIfDebugging(ex);
			}
			catch (QuotaExceededException ex)
			{
				BreakIfDebugging(ex);
			}

			return serializedEvents;
		}

		public IList<object> DeserializeEvents(IList<SerializedEvent> serializedEvents)
		{
			IList<object> deserializedEvents = new List<object>();
			List<byte> eventData = new List<byte>();

			foreach (SerializedEvent serializedEvent in serializedEvents)
			{
				// The chunks of one event are joined up to the one marked last.
				eventData.AddRange(serializedEvent.GetData());
				if (!serializedEvent.IsLastChunk)
					continue;

				try
				{
					// A SerializationException skips that event only when a debugger is attached.
					object deserializedEvent = Deserialize(serializedEvent.TypeName, 
																serializedEvent.KnownSubtypeName, 
																eventData.ToArray());

					deserializedEvents.Add(deserializedEvent);
				}
				catch (SerializationException ex)
				{
					BreakIfDebugging(ex);
				}
				finally
				{
					// The buffer is cleared in finally so that a failed event's bytes are not
					// prepended to the next event's data.
					eventData.Clear();
				}
			}
			// Trailing chunks with no final flag are never deserialized and are not returned.
			return deserializedEvents;
		}

		IEnumerable<byte[]> ToChunks(byte[] serializedData)
		{
			int dataBeginIndex = 0;

			IList<byte[]> data = new List<byte[]>();

			while (dataBeginIndex < serializedData.Length)
			{
				int remainingDataInBytes = serializedData.Length - dataBeginIndex;
				// For example, 2,500,000 bytes with a 1,048,576-byte chunk size give chunks of
				// 1,048,576, 1,048,576 and 402,848 bytes.
				int currentChunkSize = Math.Min(remainingDataInBytes, dataChunkSize);

				byte[] dataChunk = new byte[currentChunkSize];
				
				Buffer.BlockCopy(serializedData, dataBeginIndex, dataChunk, 0, currentChunkSize);
				data.Add(dataChunk);

				dataBeginIndex += currentChunkSize;
			}

			Log.Debug("Number of chunks: {0}", data.Count);
			return data;
		}

		static byte[] Serialize(object instance, IEnumerable<Type> knownSubTypes)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				DataContractSerializer serializer = new DataContractSerializer(instance.GetType(), knownSubTypes);
				serializer.WriteObject(stream, instance);

				return stream.ToArray();
			}
		}

		static object Deserialize(string typeName, string knownSubTypeName, byte[] buffer)
		{
			// Resolves the assembly-qualified name stored by SerializeEvent; Type.GetType returns
			// null when the name cannot be resolved.
			Type type = Type.GetType(typeName);

			Type[] knownSubTypes = new Type[0];
			if (knownSubTypeName != null)
				knownSubTypes = new[] { Type.GetType(knownSubTypeName) };

			using (MemoryStream inputStream = new MemoryStream(buffer))
			{
				// Max quotas lift the reader's default limits on depth, string length and array
				// size, so large events can be read.
				using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(inputStream, XmlDictionaryReaderQuotas.Max))
				{
					DataContractSerializer serializer = new DataContractSerializer(type, knownSubTypes);
					// verifyObjectName makes ReadObject reject XML whose root element does not
					// match the expected contract name.
					return serializer.ReadObject(reader, verifyObjectName: true);
				}
			}
		}

		static void BreakIfDebugging(Exception ex)
		{
			Log.Debug(ex);
			// Without a debugger the caller receives the exception; with one, execution breaks
			// here and then resumes, so the failing event is skipped.
			if (System.Diagnostics.Debugger.IsAttached)
				System.Diagnostics.Debugger.Break();
			else
				throw ex.PreserveStackTrace();
		}
	}
}
