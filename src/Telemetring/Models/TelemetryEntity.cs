/*
 * A data holder for one telemetry item: a category, a label and string values keyed by
 * TelemetryProperty.
 */
using System.Collections.Generic;

namespace CA.Core.Telemetring.Models
{
  public class TelemetryEntity
  {
    public IDictionary<TelemetryProperty, string> Properties { get; set; }
    public TelemetryCategory Category { get; set; }
    public string Label { get; set; }
  }
}
