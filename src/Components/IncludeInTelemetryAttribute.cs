using System;

namespace CA.Core.Components
{
    /// <summary>
    /// Marks a field to be included in component installation telemetry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IncludeInTelemetryAttribute : Attribute
    {
        /// <summary>IncludeInTelemetryAttribute</summary>
        public IncludeInTelemetryAttribute()
        {
        }
    }
}
