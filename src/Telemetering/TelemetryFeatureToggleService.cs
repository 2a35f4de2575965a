/*
 * Reports changed development feature toggles as telemetry records, one record per changed entry,
 * for the periodic telemetry loop to collect.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.FeatureToggling;
using CA.Core.Telemetering.Models;

namespace CA.Core.Telemetering
{
    public class TelemetryFeatureToggleService : ITelemetrySource
    {
        private readonly IDevelopmentFeatures developmentFeatures;

        public TelemetryFeatureToggleService(IDevelopmentFeatures developmentFeatures)
        {
            this.developmentFeatures = developmentFeatures;
        }

        /// <summary>
        /// Returning false keeps this source out of the gathering done before closing, so only the
        /// periodic loop queries it.
        /// </summary>
        public bool SendTelemetryBeforeClosing => false;

        public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
        {
            var list = new List<TelemetryRecord>();
            
            // Each changed toggle becomes a System record labelled "FeatureToggle", with its key
            // as Name and its value as Value. No changes yields an empty list.
            foreach (var kvp in developmentFeatures.GetChanged())
            {
                list.Add(new TelemetryRecord
                {
                    Label = "FeatureToggle",
                    Category = TelemetryCategory.System,
                    Properties = new TelemetryProperties
                    {
                        {TelemetryProperty.Name, kvp.Key},
                        {TelemetryProperty.Value, kvp.Value},
                    }
                });
            }

            // All work here is synchronous, so the list is returned as an already-completed task
            // and ct is never observed.
            return Task.FromResult<IEnumerable<TelemetryRecord>>(list);
        }
    }
}
