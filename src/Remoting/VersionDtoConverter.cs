/*
 * Sends System.Version over remoting as its string form and parses it back, keeping null as null.
 */
using System;
using Telvonex.Remoting.Common;
using Telvonex.Remoting.Plugins;

namespace CA.Core.Remoting
{
	/// <summary>
	/// This converter handles proper marshalling of System.Version type.
	/// </summary>
	internal class VersionDtoConverter : IDtoConverter
	{
		public Type TryGetDtoType(Type originalType)
		{
			if (originalType == typeof(Version))
			{
				return typeof(string);
			}

			return null;
		}


		public object ToDto(object originalObject, Type originalType, DataContext context)
		{
			if (originalObject == null)
			{
				return null;
			}

			return originalObject.ToString();
		}


		public object FromDto(object dtoObject, Type originalType, DataContext context)
		{
			if (dtoObject == null)
			{
				return null;
			}

			// The Version string constructor throws on text it cannot parse; "1.2.3" round-trips
			// to 1.2.3.
			return new Version((string) dtoObject);
		}
	}
}
