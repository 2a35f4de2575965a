using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;

namespace CA.Core.ApplicationSettings
{
    public static class InstallSettingsProvider
    {
        /// <summary>
        /// Replaces the LocalFileSettingsProvider with another provider of the same name, for the
        /// collection and for every property that used the default.
        /// </summary>
        public static void SetProvider(ApplicationSettingsBase settings, SettingsProvider newSettingsProvider)
        {
            // The name check is culture-sensitive but case-sensitive.
            if (!string.Equals("LocalFileSettingsProvider", newSettingsProvider.Name, StringComparison.CurrentCulture))
            {
                // SetProvider to something else than the default LocalFileSettingsProvider will cause two Userconfig.Config files and confuse the traffic handler.
                // Theoretical we could add the other settingsProviders to the _providers list, but that is not intended use. We need some more work if needed..
                throw new InvalidOperationException("The default settings provider  has to be named LocalFileSettingsProvider.");
            }

            var providers = new SettingsProviderCollection();
            providers.Add(newSettingsProvider);

            if (!SetProviders(settings, providers))
            {
                throw new InvalidOperationException("Unable to set a new default provider");
            }

            foreach (SettingsProperty property in settings.Properties)
            {
                if (property.Provider is LocalFileSettingsProvider)
                {
                    property.Provider = newSettingsProvider;
                }
            }
        }

        /// <summary>
        /// Writes the private _providers (Mono: providers) field through reflection. It returns false when settings
        /// is null, the field is not found or the write throws a non-fatal exception.
        /// </summary>
        private static bool SetProviders(object settings, object providerCollection)
        {
            if (settings != null)
            {
                try
                {
                    var settingsAssembly = Assembly.GetAssembly(typeof(ApplicationSettingsBase));
                    var applicationSettingsBase = settingsAssembly?.GetType("System.Configuration.ApplicationSettingsBase");
                    // The .NET Framework names the field _providers, Mono names it providers.
                    var fieldInfo = applicationSettingsBase?.GetField("_providers",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        ?? applicationSettingsBase?.GetField("providers", BindingFlags.Instance | BindingFlags.NonPublic);

                    if (fieldInfo != null)
                    {
                        fieldInfo.SetValue(settings, providerCollection);
                        return true;
                    }
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    return false;
                }
            }
            return false;
        }
    }
}
