/*
 * Adds a telemetry section to a configuration sheet. The section holds one setting for whether
 * anonymous data may be shared, read from the telemetry registry store at generation time.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.ConfigurationSheets;
using CA.Core.ConfigurationSheets.XmlCreator;
using CA.Core.Telemetering;

namespace CA.Core.ConfigurationSheets.XmlCreator.Private
{
    internal class TelemetryXmlCreator : ITelemetryXmlCreator
    {
        private readonly ITelemetryRegistryIO telemetryRegistryIO;

        public TelemetryXmlCreator(ITelemetryRegistryIO telemetryRegistryIO)
        {
            this.telemetryRegistryIO = telemetryRegistryIO;
        }

        public void Generate(ConfigurationSheet document)
        {
            Parameter
                .RequiresNotNull(document)
                .OrThrow();
            Log.Info("Adding telemetry information to configuration sheet XML");

            var telemetrySection = document.AddSection(Sections.Telemetry);
            // The value is written as the ToString text of GetTelemetryEnabled's result, so its
            // wording follows that type's string form.
            telemetrySection.AddSetting(
                Elements.Telemetry.MayShareAnonymousData, 
                this.telemetryRegistryIO.GetTelemetryEnabled().ToString());
        }
    }
}
