/*
 * Works out which UI languages are available and which one to use. Available cultures are found
 * once, on first need, by probing the resource manager for each known culture, and the default
 * "en" is put in front of them. A new preferred language is checked against that list before it is
 * written through the registry accessor. Reads fall back from the stored preferred language to the
 * installed one.
 */
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.ApplicationSettings;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.Localization.Private;

[SingleInstance]
internal class PreferredLanguageService : IPreferredLanguageService
{
    public static string DefaultLanguageCode = "en";

    private readonly ILanguageRegistryAccessor languageRegistryAccessor;
    private readonly Func<Type, IResourceManagerWrapper> resourceManagerWrapperFactory;
    private readonly Lazy<IReadOnlyList<CultureInfo>> availableResourceCultures;

    public PreferredLanguageService(
        ILanguageRegistryAccessor languageRegistryAccessor,
        Func<Type, IResourceManagerWrapper> resourceManagerWrapperFactory)
    {
        this.languageRegistryAccessor = languageRegistryAccessor;
        this.resourceManagerWrapperFactory = resourceManagerWrapperFactory;

        // lazy get: .NET 6 uses its cache and might not load all available resources at once; the fallback mechanism tries according to preferred language + fallback code -> no point to do this eagerly
        availableResourceCultures = new Lazy<IReadOnlyList<CultureInfo>>(() => GetAvailableResourceCultures());
    }

    public IReadOnlyList<Language> GetInstalledLanguages()
    {
        // The probe skips cultures whose two-letter language is the default, so "en" appears only
        // once, at the head of the list.
        var cultureList = new List<CultureInfo> { CultureInfo.GetCultureInfo(PreferredLanguageService.DefaultLanguageCode) };
        cultureList.AddRange(availableResourceCultures.Value);
        return cultureList.Select(Convert.ToLanguage).AsReadOnly();
    }

    public void UpdatePreferredLanguage(string newLanguage)
    {
        // Codes are compared in the form Convert.ToLanguage produces. An unknown code throws
        // before anything is written to the registry.
        if (GetInstalledLanguages().All(l => l.LanguageCode != newLanguage))
        {
            throw new InvalidOperationException("The selected language is not installed.");
        }
        this.languageRegistryAccessor.SetPreferredLanguage(newLanguage);
    }

    public string GetPreferredLanguageCode()
    {
        // Unlike TryGetPreferredLanguage, this does not check the result against the available
        // languages.
        return this.languageRegistryAccessor.GetPreferredLanguage()
            ?? this.languageRegistryAccessor.GetInstalledLanguage();
    }

    public string? TryGetPreferredLanguage()
    {
        var availableLanguageCodes = this.availableResourceCultures.Value.Select(c => c.Name).ToList();
        availableLanguageCodes.Add(DefaultLanguageCode);

        // Each registry value must equal an available culture name exactly. For example, with "fr"
        // preferred but not available and "de" installed and available, "de" is returned; if
        // neither matches, the result is null.
        return InternalTryGetPreferredLanguage(
                   this.languageRegistryAccessor.GetPreferredLanguage(),
                   availableLanguageCodes)
               ?? InternalTryGetPreferredLanguage(
                   this.languageRegistryAccessor.GetInstalledLanguage(),
                   availableLanguageCodes);
    }

    private static string? InternalTryGetPreferredLanguage(
        string? language,
        IEnumerable<string> validLanguages)
    {
        if (language == null)
        {
            return null;
        }

        return validLanguages.FirstOrDefault(l => l == language);
    }

    private IReadOnlyList<CultureInfo> GetAvailableResourceCultures()
    {
        var availableLanguages = new List<CultureInfo>();
        var resourceManager = this.resourceManagerWrapperFactory(typeof(Properties.Resources));
        foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
        {
            var hasResourceFile = false;
            try
            {
                if (cultureInfo.Equals(CultureInfo.InvariantCulture)
                    || cultureInfo.TwoLetterISOLanguageName == PreferredLanguageService.DefaultLanguageCode)
                {
                    continue;
                }

                // With tryParents false there is no fallback to a parent culture, so a non-null
                // set means resources exist for exactly this culture.
                var set = resourceManager.GetResourceSet(cultureInfo, true, false);
                hasResourceFile = set != null;
            }
            catch (CultureNotFoundException ex)
            {
                // The culture is then left out, because hasResourceFile stays false.
                Log.Warn("Culture {0} could not be loaded", ex.InvalidCultureName);
            }

            if (hasResourceFile)
            {
                availableLanguages.Add(cultureInfo);
            }
        }

        // Frees the resource sets loaded during the probe; the returned list holds only
        // CultureInfo objects.
        resourceManager.ReleaseAllResources();

        return availableLanguages;
    }
}
