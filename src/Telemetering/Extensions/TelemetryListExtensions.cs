/*
 * Appends a UI-category telemetry entry labelled ViewFrame to a list, carrying the caller's
 * property map.
 */
using System.Collections.Generic;
using CA.Core.Telemetering.Models;

namespace CA.Core.Telemetering.Extensions
{
	public static class TelemetryListExtensions
	{
		public static void AddViewFrame(this IList<TelemetryEntity> list, IDictionary<TelemetryProperty, string> properties)
		{
			// Each call adds one new entry, even when an equal one is already in the list.
			list.Add(
				new TelemetryEntity()
				{
					Category = TelemetryCategory.UI,
					Label = "ViewFrame",
					Properties = properties
				}
			);
		}
	}
}
