/*
 * Wraps a string telemetry value. The implicit conversion lets plain strings be used wherever a
 * TelemetryPropertyValue is expected, and subclasses can override Value.
 */
namespace CA.Core.Telemetering
{
    public class TelemetryPropertyValue
    {
        protected TelemetryPropertyValue(string value)
        {
            Value = value;
        }

        public virtual string Value { get; }

        public static implicit operator TelemetryPropertyValue(string value)
        {
            return Create(value);
        }
        
        public static TelemetryPropertyValue Create(string value)
        {
            return new TelemetryPropertyValue(value);
        }
    }
}
