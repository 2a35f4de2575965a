using System.Collections.Generic;

namespace CA.Core.Localization
{
    /// <summary>
    /// The installed UI languages and the user's preferred one.
    /// </summary>
    public interface IPreferredLanguageService
    {
        IReadOnlyList<Language> GetInstalledLanguages();

        void UpdatePreferredLanguage(string newLanguage);

        string GetPreferredLanguageCode();

        string TryGetPreferredLanguage();
    }
}
