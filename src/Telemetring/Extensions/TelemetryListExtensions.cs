/*
 * Adds one TelemetryEntity to a telemetry list, with the UI category, the
 * TelemetryConstants.ViewFrame label and the caller's property dictionary.
 */
using System.Collections.Generic;
using CA.Core.Telemetring.Models;

namespace CA.Core.Telemetring.Extensions
{
    public static class TelemetryListExtensions
    {
        public static void AddViewFrame(this IList<TelemetryEntity> list, IDictionary<TelemetryProperty, string> properties) =>
            list.Add(new TelemetryEntity
            {
                Category = TelemetryCategory.UI,
                Label = TelemetryConstants.ViewFrame,
                Properties = properties
            });
    }
}
