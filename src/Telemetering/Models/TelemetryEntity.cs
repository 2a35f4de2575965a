/*
 * Holds one telemetry record: a label, a category and a map from property to value.
 */
using System.Collections.Generic;

namespace CA.Core.Telemetering.Models
{
    public class TelemetryEntity
    {
        public IDictionary<TelemetryProperty, string> Properties { get; set; }
        public TelemetryCategory Category { get; set; }
        public string Label { get; set; }
    }
}
