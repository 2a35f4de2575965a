/*
 * Converts objects to and from bytes with BinaryFormatter for the UDP sender and receiver.
 * Deserialization goes through a binder that limits which types may be created.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CA.Core.UdpBroadcast.Private
{
	internal static class Serializer
	{
		internal static T To<T>(byte[] bytes)
		{
			BinaryFormatter formatter = new BinaryFormatter { Binder = new RestrictedBinder(typeof(T)) };
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			{
				// A root object that is not a T, including null, yields default(T) instead of an
				// exception. A disallowed type throws SerializationException from the binder.
				return formatter.Deserialize(memoryStream) is T result
					? result
					: default(T);
			}
		}

		internal static byte[] ToBytes<T>(T obj)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream memoryStream = new MemoryStream())
			{
				formatter.Serialize(memoryStream, obj);
				memoryStream.Seek(0, SeekOrigin.Begin);
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Only lets types from the expected type's assembly and plain core types be deserialized.
		/// </summary>
		private sealed class RestrictedBinder : SerializationBinder
		{
			private readonly Type expectedType;

			public RestrictedBinder(Type expectedType)
			{
				this.expectedType = expectedType;
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				// With throwOnError false, an unresolvable name returns null, which is then
				// rejected like a disallowed type.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == null || !IsAllowed(type))
				{
					throw new SerializationException($"Type '{typeName}' is not allowed.");
				}

				return type;
			}

			private bool IsAllowed(Type type)
			{
				// Arrays are judged by their element type, recursively, so int[][] is checked as
				// int.
				if (type.IsArray)
				{
					return IsAllowed(type.GetElementType());
				}

				// Any type from T's own assembly is accepted.
				if (type.Assembly == expectedType.Assembly)
				{
					return true;
				}

				// Beyond T's assembly, only core library types are considered, and delegates never
				// are.
				if (type.Assembly != typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type))
				{
					return false;
				}

				// For example, System.Int32 and System.Collections.Generic.List`1 pass, while
				// System.IO.FileInfo fails because of its namespace.
				return (type.Namespace == "System" && type.FullName != "System.DelegateSerializationHolder")
					|| type.Namespace == "System.Collections.Generic";
			}
		}
	}
}
