/*
 * Data holder for a device's category, label and per-property string values.
 */
using System.Collections.Generic;

namespace CA.Core.Telemetring.Models
{
    public class TelemetryDevice
    {
        /// <summary>
        /// Null until a caller assigns a dictionary.
        /// </summary>
        public IDictionary<TelemetryProperty, string> Properties { get; set; }
        public TelemetryCategory Category { get; set; }
        public string Label { get; set; }
    }
}
