/*
 * Builds a Language from a CultureInfo, using the culture name as the code and the native name,
 * with its first character upper-cased by that culture's rules, as the display name, so "français
 * (France)" becomes "Français (France)".
 */
using CA.Core.ApplicationSettings;
using CA.Core.RegistryAccess;
using System.Globalization;
using System.Linq;

namespace CA.Core.Localization.Private
{
    internal static class Convert
    {
        public static Language ToLanguage(CultureInfo cultureInfo)
        {
            return new Language
            {
                DisplayName = cultureInfo.NativeName.First().ToString(cultureInfo).ToUpper(cultureInfo) +
                              string.Join(string.Empty, cultureInfo.NativeName.Skip(1)),
                LanguageCode = cultureInfo.Name
            };
        }
    }
}
