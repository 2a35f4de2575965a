namespace CA.Core.ApplicationSettings;

public interface ILanguageRegistryAccessor
{
    /// <summary>
    /// Returns localization language codes, e.g. "fi-FI" or "zh-CN". Returns null if entry missing.
    /// </summary>
    string GetPreferredLanguage();

    /// <summary>
    /// Returns localization language code for the language currently installed. Null if entry missing.
    /// </summary>
    string GetInstalledLanguage();

    /// <summary>
    /// Sets the preferred language (e.g. "fi-FI" or "zh-CN")
    /// </summary>
    void SetPreferredLanguage(string language);
}
