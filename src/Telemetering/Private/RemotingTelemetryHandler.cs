/*
 * Counts types that remoting failed to find while deserializing, keeping two separate tallies, and
 * reports them as telemetry. Each report increments a count keyed by "type, assembly".
 * GetTelemetryAsync drains both tallies, so each count is reported once, and sends one API record
 * whose property holds both tallies as JSON; it also logs that JSON as a warning. Nothing is
 * reported when both tallies are empty.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Remoting.Plugins;
using CA.Core.Telemetering.Models;
using Newtonsoft.Json;

namespace CA.Core.Telemetering.Private
{
    [SingleInstance]
	public class RemotingTelemetryHandler : IRemotingTelemetryHandler, ITelemetrySource
    {
	    private readonly ConcurrentDictionary<string,int> missingTypes = new ConcurrentDictionary<string, int>();
	    private readonly ConcurrentDictionary<string,int> missingRecastTypes = new ConcurrentDictionary<string, int>();


		/// <summary>
		/// Requests telemetry collection before closing as well.
		/// </summary>
		public bool SendTelemetryBeforeClosing => true;


		public void MissingTypeDuringDeserialization(string assembly, string type)
		{
			AddMissingType(missingTypes, assembly, type);
		}


	    public void MissingTypeDuringRecastDeserialization(string assembly, string type)
	    {
		    AddMissingType(missingRecastTypes, assembly, type);
	    }


	    public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
	    {
		    var missing = GetMissingTypes(missingTypes);
		    var missingRecast = GetMissingTypes(missingRecastTypes);

		    if (missing.IsEmpty() && missingRecast.IsEmpty())
		    {
			    return Task.FromResult(Enumerable.Empty<TelemetryRecord>());
		    }

			// Serialized as {"missing":{...},"missingRecast":{...}}; for example, two reports of
			// type T from assembly A give {"T, A":2} under missing.
			var missingTypesString = JsonConvert.SerializeObject(new
		    {
			    missing,
			    missingRecast
		    });

		    var telemetry = new List<TelemetryRecord>
		    {
			    new TelemetryRecord
			    {
				    Category = TelemetryCategory.API,
				    Label = "WindowsClientApiInvalidType",
				    Properties = new TelemetryProperties
				    {
						{TelemetryProperty.MissingDeserializationTypes, missingTypesString}
				    }
			    }
		    };

		    Log.Warn($"Missing deserialization types found in remoting: {missingTypesString}");

		    return Task.FromResult((IEnumerable<TelemetryRecord>) telemetry);
	    }


		private static void AddMissingType(
			ConcurrentDictionary<string, int> types,
			string assembly,
			string type)
	    {
		    // Starts at 1 and adds 1 on each further report, atomically per key.
		    types.AddOrUpdate(
			    $"{type}, {assembly}",
			    1,
			    (k, v) => v + 1);
	    }


		private static Dictionary<string,int> GetMissingTypes(ConcurrentDictionary<string, int> types)
		{
			var missing = new Dictionary<string, int>();
			// Removes each key as it is read, so reports that arrive during the drain are either
			// included here or kept for the next call.
			foreach (var key in types.Keys)
				if (types.TryRemove(key, out var count))
					missing[key] = count;

			return missing;
		}
	}
}
