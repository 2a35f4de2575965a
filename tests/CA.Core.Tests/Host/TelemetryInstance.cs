namespace CA.Core.Tests.Host
{
    using Telvonex.Telemetry;

    /// <summary>The host program's telemetry instance: the stand-in sender over the program's telemetry context.</summary>
    public class TelemetryInstance : Telvonex.Telemetry.TelemetryInstance
    {
        public TelemetryInstance(ITelemetryContext context)
            : base(context)
        {
        }
    }
}
