/*
 * Derives resource folders by joining the application assembly directory with the activated,
 * server or fallback language code. Before activation the code is null, and Path.Combine with an
 * empty string returns the directory itself; with "de-DE" the path ends in "de-DE".
 */
using CA.Core.ApplicationSettings;

namespace CA.Core.Localization.Private
{
    internal class LocalizedPathService : ILocalizedPathService
    {
        private readonly ILocalizationService localizationService;
        private readonly ILocations locations;

        public LocalizedPathService(ILocalizationService localizationService, ILocations locations)
        {
            this.localizationService = localizationService;
            this.locations = locations;
        }

        public string ResourcePath => System.IO.Path.Combine(locations.ApplicationAssemblyDirectory, localizationService.ActivatedLanguageCode ?? string.Empty);

        public string ServerResourcePath => System.IO.Path.Combine(locations.ApplicationAssemblyDirectory, localizationService.ActivatedServerLanguageCode ?? string.Empty);

        public string FallbackResourcePath => System.IO.Path.Combine(locations.ApplicationAssemblyDirectory, localizationService.FallbackLanguageCode);
    }
}
