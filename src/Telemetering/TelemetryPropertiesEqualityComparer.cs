/*
 * Equality comparer for TelemetryProperties that handles nulls itself and otherwise uses the
 * class's own Equals and GetHashCode.
 */
using System.Collections.Generic;

namespace CA.Core.Telemetering
{
    public class TelemetryPropertiesEqualityComparer : IEqualityComparer<TelemetryProperties>
    {
        public static readonly TelemetryPropertiesEqualityComparer Instance = new TelemetryPropertiesEqualityComparer(); 
        
        public bool Equals(TelemetryProperties x, TelemetryProperties y)
        {
            // Two nulls, or the same reference, compare equal.
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.Equals(y);
        }

        public int GetHashCode(TelemetryProperties obj) => obj.GetHashCode();
    }
}
