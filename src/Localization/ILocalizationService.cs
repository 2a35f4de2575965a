namespace CA.Core.Localization
{
    /// <summary>
    /// Chooses the client and server languages and applies them to the thread cultures.
    /// </summary>
    public interface ILocalizationService
    {
        string FallbackLanguageCode { get; }

        string ActivatedLanguageCode { get; }

        string ActivatedServerLanguageCode { get; }

        string GetLanguageCodeSetting();

        string GetServerLanguageCodeSetting();

        void InitializeLanguageSettings();

        void InitializeServerLanguageSettings();
    }
}
