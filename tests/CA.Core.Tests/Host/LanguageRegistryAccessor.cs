namespace CA.Core.Tests.Host
{
    using CA.Core.ApplicationSettings;

    /// <summary>The host program's language settings, kept in memory.</summary>
    public class LanguageRegistryAccessor : ILanguageRegistryAccessor
    {
        private string preferredLanguage;

        public string InstalledLanguage { get; set; } = "en";

        public string GetPreferredLanguage() => preferredLanguage;

        public string GetInstalledLanguage() => InstalledLanguage;

        public void SetPreferredLanguage(string language) => preferredLanguage = language;
    }
}
