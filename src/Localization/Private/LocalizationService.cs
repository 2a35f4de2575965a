/*
 * Chooses a language code, either from the user's preferred setting or from the server setting
 * checked against installed languages, falling back to the default code otherwise. Activating a
 * code stores it in ActivatedLanguageCode or ActivatedServerLanguageCode, which
 * LocalizedPathService turns into resource folders, and then rebuilds the thread culture and a UI
 * culture. The UI culture takes its language from the code but its number and date formats from
 * the culture captured at static initialization, with the Gregorian calendar and no digit
 * substitution, and is published through Cultures.UICulture.
 */
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace CA.Core.Localization.Private
{
    [SingleInstance]
    internal class LocalizationService : ILocalizationService
    {
        private readonly IPreferredLanguageService preferredLanguageService;
        private readonly IServerLanguageService serverLanguageService;

        public LocalizationService(IPreferredLanguageService preferredLanguageService,
            IServerLanguageService serverLanguageService)
        {
            this.preferredLanguageService = preferredLanguageService;
            this.serverLanguageService = serverLanguageService;
        }

        public string FallbackLanguageCode => PreferredLanguageService.DefaultLanguageCode;

        /// <summary>
        /// Null until InitializeLanguageSettings runs; the server code likewise stays null until
        /// InitializeServerLanguageSettings runs.
        /// </summary>
        public string ActivatedLanguageCode { get; private set; }

        public string ActivatedServerLanguageCode { get; private set; }

        public string GetLanguageCodeSetting()
        {
            // CA's want it to always fallback to DefaultLanguageCode if the setting is invalid.
            return preferredLanguageService.TryGetPreferredLanguage() ?? PreferredLanguageService.DefaultLanguageCode;
        }
        
        public string GetServerLanguageCodeSetting()
        {
            var availableLanguages = preferredLanguageService.GetInstalledLanguages();
            var serverLanguageCode = serverLanguageService.GetServerLanguageCode();

            // A server code counts only if an installed language has exactly that code; a null
            // code, or one such as "xx-YY" with no installed match, yields the default.
            if (serverLanguageCode == null || !availableLanguages.Any(l => l.LanguageCode == serverLanguageCode))
            {
                return PreferredLanguageService.DefaultLanguageCode;
            }

            return serverLanguageCode;
        }
        
        public void InitializeLanguageSettings()
        {
            var languageCode = GetLanguageCodeSetting();
            ActivatedLanguageCode = languageCode;
            Log.Info("Using language code; {0}", languageCode);
            InitializeLanguageSettingsInternal(languageCode);
        }

        public void InitializeServerLanguageSettings()
        {
            var languageCode = GetServerLanguageCodeSetting();
            ActivatedServerLanguageCode = languageCode;
            Log.Info("Using server language code; {0}", languageCode);
            InitializeLanguageSettingsInternal(languageCode);
        }

        private static void InitializeLanguageSettingsInternal(string languageCode)
        {
            try
            {
                // Rebuilding the current culture from its own name yields a new, writable
                // instance, which the two format changes below rely on; a name that cannot be
                // resolved is replaced by the chosen language.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            }
            catch (CultureNotFoundException)
            {
                Log.Warn("The initial set culture is invalid: {0}", Thread.CurrentThread.CurrentCulture.Name);  
                Thread.CurrentThread.CurrentCulture = new CultureInfo(languageCode);
            }
            
            Thread.CurrentThread.CurrentCulture.NumberFormat.DigitSubstitution = DigitShapes.None;
            
            Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new GregorianCalendar();

            var uiCulture = GetUICulture(languageCode, OriginalCurrentCulture);
            Cultures.UICulture = uiCulture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }
        
        private static CultureInfo GetUICulture(string languageCode, CultureInfo originalCurrentCulture)
        {
            // GetCultureInfo returns a shared read-only instance, so it is cloned before its
            // formats are replaced. With code "de-DE" on an en-US machine, the language is German
            // while numbers and dates keep en-US formats.
            var cultureInfo = (CultureInfo)CultureInfo.GetCultureInfo(languageCode).Clone();
            cultureInfo.NumberFormat = GetNumberFormat(originalCurrentCulture);
            cultureInfo.DateTimeFormat = GetDateTimeFormat(originalCurrentCulture);
            return cultureInfo;
        }

        private static DateTimeFormatInfo GetDateTimeFormat(CultureInfo originalCurrentCulture)
        {
            var dateTimeFormat = (DateTimeFormatInfo)originalCurrentCulture.DateTimeFormat.Clone();
            dateTimeFormat.Calendar = new GregorianCalendar();
            return dateTimeFormat;
        }

        private static NumberFormatInfo GetNumberFormat(CultureInfo originalCurrentCulture)
        {
            var numberFormat = (NumberFormatInfo)originalCurrentCulture.NumberFormat.Clone();
            numberFormat.DigitSubstitution = DigitShapes.None;
            return numberFormat;
        }

        /// <summary>
        /// Clone of the current culture taken when the static fields are initialized, before any
        /// activation here replaces the thread culture; every UI culture borrows its number and
        /// date formats from it.
        /// </summary>
        private static readonly CultureInfo OriginalCurrentCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
    }
}
