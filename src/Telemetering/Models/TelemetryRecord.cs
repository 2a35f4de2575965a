using System;
using System.Collections.Generic;

namespace CA.Core.Telemetering.Models
{
    /// <summary>
    /// Records that can be used to construct custom events.
    /// </summary>
    public class TelemetryRecord
    {
        /// <summary>
        /// Property set.
        /// </summary>
        public TelemetryProperties Properties { get; set; }

        /// <summary>
        /// Category of the event.
        /// </summary>
        public TelemetryCategory Category { get; set; }

        /// <summary>
        /// Name of the event.
        /// </summary>
        public string Label { get; set; }
    }

    /// <summary>
    /// Two records are equal when their category and label match and their property sets compare
    /// equal under the property comparer.
    /// </summary>
    public class TelemetryRecordEqualityComparer : IEqualityComparer<TelemetryRecord>
    {
        public bool Equals(TelemetryRecord x, TelemetryRecord y)
        {
            // This also covers the case where both are null.
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return
                x.Category == y.Category &&
                x.Label == y.Label &&
                TelemetryPropertiesEqualityComparer.Instance.Equals(x.Properties, y.Properties);

        }

        public int GetHashCode(TelemetryRecord obj)
        {
            // Since we are using Telemetry Client API to track custom events,
            // we don't want to use the duplicated records with the same properties.
            return HashCode.Combine(obj.Properties, (int)obj.Category, obj.Label);
        }
    }
}
