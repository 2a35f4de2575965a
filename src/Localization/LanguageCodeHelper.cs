using System;
using System.Globalization;

namespace CA.Core.Localization
{
    /// <summary>
    /// Helper class for looking up language codes.
    /// </summary>
    public static class LanguageCodeHelper
    {
        private const string FiveLetterPattern = "{0}{1}{2}";

        private const string DefaultLanguageCodePattern = "en{0}US";

        /// <summary>
        /// Gets the language code in the format "en_us".
        /// </summary>
        /// <param name="language">The system name.</param>
        /// <param name="separator">The separating word for the language code.</param>
        /// <returns>The NetInstaller language code.</returns>
        public static string GetFiveLetterLanguageCode(string language, string separator = "_")
        {
            try
            {
                var languageInfo = CultureInfo.CreateSpecificCulture(language);
                var regionInfo = new RegionInfo(languageInfo.CompareInfo.LCID);
                // Russian region is mapped to KZ, so "ru-RU" becomes "ru_KZ" while "de-DE" becomes
                // "de_DE".
                var twoLetterRegion = regionInfo.TwoLetterISORegionName == "RU" ? "KZ" : regionInfo.TwoLetterISORegionName;
                return string.Format(CultureInfo.InvariantCulture, FiveLetterPattern, languageInfo.TwoLetterISOLanguageName, separator, twoLetterRegion);
            }
            catch (ArgumentException ex)
            {
                // Unknown or empty culture names fall back to "en" + separator + "US".
                Telvonex.Core.Logging.Log.Warn("Invalid language name: {0}. {1}", language, ex);
            }

            return GetDefaultLanguageCode(separator);
        }

        /// <summary>
        /// Gets the default language code, which is "en_US".
        /// </summary>
        /// <param name="separator">The separating word for the language code.</param>
        /// <returns>The NetInstaller default language code.</returns>
        public static string GetDefaultLanguageCode(string separator = "_")
        {
            return string.Format(CultureInfo.InvariantCulture, DefaultLanguageCodePattern, separator);
        }
    }
}
