/*
 * Writes the feature toggles that the development features service reports as changed into a
 * feature-toggles section of a configuration sheet, one name-value setting per toggle.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.ConfigurationSheets;
using CA.Core.ConfigurationSheets.XmlCreator;
using CA.Core.FeatureToggling;

namespace CA.Core.ConfigurationSheets.XmlCreator.Private
{
    /// <summary>
    /// Creator for Feature Toggle XML.
    /// </summary>
    public class FeatureToggleXmlCreator : IFeatureToggleXmlCreator
    {
        private readonly IDevelopmentFeatures developmentFeatures;

        /// <summary>
        /// FeatureToggleXmlCreator
        /// </summary>
        public FeatureToggleXmlCreator(IDevelopmentFeatures developmentFeatures)
        {
            this.developmentFeatures = developmentFeatures;
        }

        /// <summary>
        /// <see cref="IFeatureToggleXmlCreator.Generate"/>
        /// </summary>
        public void Generate(ConfigurationSheet document)
        {
            Parameter
                .RequiresNotNull(document)
                .OrThrow();
            Log.Info("Adding feature toggles to configuration sheet");

            // The section is added even when no toggle has changed, in which case it stays empty.
            var featureTogglesSection = document.AddSection(Sections.FeatureToggles);
            foreach (var toggle in developmentFeatures.GetChanged())
            {
                // A null toggle value is not rejected; AddSetting logs a warning and writes an
                // empty value instead.
                featureTogglesSection.AddSetting(toggle.Key, toggle.Value);
            }
        }
    }
}
