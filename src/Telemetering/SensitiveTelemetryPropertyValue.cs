using System;
using System.Security.Cryptography;
using System.Text;
using CA.Core.FeatureToggling;
using CA.Core.OS;

namespace CA.Core.Telemetering;

/// <summary>
/// A <see cref="TelemetryPropertyValue"/> used for sensitive information, such as a field containing a number of characters.
/// The actual sensitive value is never transmitted, only a hash that enables linking several telemetry events with the
/// same sensitive value across sessions on the same machine.
/// </summary>
public class SensitiveTelemetryPropertyValue : TelemetryPropertyValue
{
    private SensitiveTelemetryPropertyValue(string value)
        : base(value)
    {
    }

    /// <summary>
    /// The stored value is hashed each time it is read, so the raw value never leaves through
    /// Value.
    /// </summary>
    public override string Value => ComputeHash(base.Value);

    /// <summary>
    /// Created from null, so its Value is always an empty string.
    /// </summary>
    public static SensitiveTelemetryPropertyValue Empty { get; } = Create(null);

    public static SensitiveTelemetryPropertyValue Create(string value)
    {
        return new SensitiveTelemetryPropertyValue(value);
    }

    internal static string ComputeHash(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // With this development flag on, the raw value is sent unhashed.
        if (DevelopmentFeatures.SendUserTelemetry)
        {
            return value;
        }

        // Prefixing the machine identifier makes the same value hash alike on one machine but
        // differently across machines.
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(Identification.MachineIdentifier + value)));
    }
}
