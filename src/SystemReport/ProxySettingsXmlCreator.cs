using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.Common;
using CA.Core.ConfigurationSheets;

namespace CA.Core.SystemReport
{
    /// <summary>
    /// Creates XML for proxy configuration    
    /// Example:
    /// <Section name="ProxySettings">
    ///    <Setting name="Internet options proxy" value="http://127.0.0.1:8888/" />
    /// </Section>
    /// </summary>
    public static class ProxySettingsXmlCreator
    {
        /// <summary>
        /// Generates configuration sheet from a xml sheet document.
        /// </summary>
        /// <param name="document">Configuration sheet document.</param>
        public static void Generate(ConfigurationSheet document)
        {
            Parameter.RequiresNotNull(document, nameof(document));

            Log.Info("Adding proxy information to configuration sheet XML");

            var proxySettings = document.AddSection("ProxySettings");

            AddIeProxySettings(proxySettings);
        }

        private static void AddIeProxySettings(ConfigurationSheetSection section)
        {
            // Only the Internet Options HTTP proxy is reported. A null result is shown as the
            // sheet's "none" marker.
            var proxyUri = ProxyHelper.GetIeHttpProxyUri();

            section.AddSetting("Internet options proxy", proxyUri is null ? ConfigurationSheetUtilities.NoneValue : proxyUri.AbsoluteUri);
        }
    }
}
