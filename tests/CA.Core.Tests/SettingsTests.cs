namespace CA.Core.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    using CA.Core.ApplicationSettings;
    using CA.Core.FeatureToggling;
    using CA.Core.License;
    using CA.Core.Localization;
    using CA.Core.Tests.Host;

    using Xunit;

    public class SettingsTests
    {
        [Fact]
        public void REG_3_HoldsAppWideSettingsAndParameters()
        {
            HostSettings.EnsureRegistered();
            Parameters.Add("REG_3", "Retries", 3);

            Assert.Same(TestHost.Resolve<IProductInformation>(), SettingsService.Get<IProductInformation>());
            Assert.Equal(3, Parameters.Get<int>("REG_3", "Retries"));
            Assert.Throws<ParameterDefinitionException>(() => Parameters.Add("REG_3", "Retries", 4));
            Assert.Throws<InvalidCastException>(() => Parameters.Get<string>("REG_3", "Retries"));
        }

        [Fact]
        public void REG_4_SavesUserSettingsThroughTheInstalledProvider()
        {
            var provider = new MemorySettingsProvider("LocalFileSettingsProvider");
            var settings = new ClientSettings();
            InstallSettingsProvider.SetProvider(settings, provider);

            Assert.Equal(5, settings.Volume);
            settings.Volume = 9;
            settings.Save();

            var reloaded = new ClientSettings();
            InstallSettingsProvider.SetProvider(reloaded, provider);
            Assert.Equal(9, reloaded.Volume);
            Assert.True(UpgradableSettingHelperUtility.IsUpgradingToNewerVersion(new SoftwareVersion("5.11.2"), new SoftwareVersion("5.12.3")));
        }

        [Fact]
        public void REG_4_UpgradesAValueSavedByAnOlderVersion()
        {
            HostSettings.EnsureRegistered();
            var section = System.Xml.XmlConvert.EncodeLocalName(typeof(UpgradedSettings).FullName);
            var older = Path.Combine(CA.Core.Environments.TelvonexEnvironment.CurrentWinUserLocalSettingsFolderPath, "5.11.0");
            Directory.CreateDirectory(older);
            File.WriteAllText(Path.Combine(older, "user.config"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><userSettings><" + section + "><setting name=\"Volume\" serializeAs=\"String\"><value>7</value></setting></" + section + "></userSettings></configuration>");
            try
            {
                var settings = new UpgradedSettings();
                InstallSettingsProvider.SetProvider(settings, new UpgradableSettingsProvider());
                Assert.Equal(5, settings.Volume);

                settings.Upgrade();
                Assert.Equal(7, settings.Volume);
            }
            finally
            {
                Directory.Delete(older, true);
            }
        }

        [Fact]
        public void REG_5_LaysOutServerPortsFromTheBasePortOrTheCommandLine()
        {
            HostSettings.EnsureRegistered();
            TestHost.Resolve<IServerAdminSettings>().SetPortNumberBase(50000);
            var ports = TestHost.Resolve<IIncomingPortsSettings>();
            var commandLine = TestHost.Resolve<ICommandLinePortSettings>();

            Assert.Equal(new[] { 50000, 50002, 50004, 50006, 50007 }, ports.GetPorts());
            Assert.Equal(443, ports.ReverseProxyPort);
            commandLine.MainHttpPortParameterArgument = 60000;
            try
            {
                Assert.Equal(60002, ports.MainTcpPort);
                Assert.Equal(60008, ports.ReverseProxyPortInternal);
            }
            finally
            {
                commandLine.MainHttpPortParameterArgument = null;
            }
        }

        [Fact]
        public void REG_6_TogglesFeaturesFromTheCommandLine()
        {
            try
            {
                DevelopmentFeaturesConfiguration.Apply(
                    new[] { "--AccWsDev", "--SingleInstance=maybe", "--DiscoverTelvonexOnvifCameras=true" },
                    TelvonexProductType.Client);

                Assert.True(DevelopmentFeatures.AccWsDev);
                Assert.False(DevelopmentFeatures.SingleInstance);
                Assert.False(DevelopmentFeatures.DiscoverTelvonexOnvifCameras);
                var changed = TestHost.Resolve<IDevelopmentFeatures>().GetChanged();
                Assert.Equal("True", changed["AccWsDev"]);
                Assert.Equal("False", changed["SingleInstance"]);
                Assert.Contains("AccWsDev=?", DevelopmentFeaturesConfiguration.GetAcceptableCommandLineArgs(TelvonexProductType.Client));
            }
            finally
            {
                AppContext.SetSwitch("Switch.Telvonex.DevelopmentFeatures.AccWsDev", false);
                AppContext.SetSwitch("Switch.Telvonex.DevelopmentFeatures.SingleInstance", true);
            }
        }

        [Fact]
        public void REG_7_SelectsTheUiLanguageAndItsResourcePath()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                TestHost.Resolve<ILanguageRegistryAccessor>().SetPreferredLanguage("fr-FR");
                var localization = TestHost.Resolve<ILocalizationService>();
                localization.InitializeLanguageSettings();

                Assert.Equal("en", localization.ActivatedLanguageCode);
                Assert.Equal("en", TestHost.Resolve<ICultureProvider>().UICulture.Name);
                Assert.Equal("en", localization.GetServerLanguageCodeSetting());
                Assert.Equal(
                    Path.Combine(TestHost.Resolve<ILocations>().ApplicationAssemblyDirectory, "en"),
                    TestHost.Resolve<ILocalizedPathService>().ResourcePath);
                Assert.Equal("en", TestHost.Resolve<IPreferredLanguageService>().GetInstalledLanguages()[0].LanguageCode);
                Assert.Throws<InvalidOperationException>(() => TestHost.Resolve<IPreferredLanguageService>().UpdatePreferredLanguage("fr-FR"));
                Assert.Equal("de_DE", LanguageCodeHelper.GetFiveLetterLanguageCode("de-DE"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void REG_9_ListsCountriesAndReadsLicenceKeys()
        {
            Assert.Equal("Sweden", CountryList.GetCountryByCode(180));
            Assert.True(CountryList.IsAmericaSelected(CountryList.UsaName));
            Assert.Equal("Home (0)", FormConstants.GetCompanySizes()[0]);
            Assert.Equal("2", LicenseConstantValues.GetLicenseTypeIndicationInLicenseKey("ACS2000-0312-ABCD-1234-ABCDEF"));
            Assert.Equal(3, LicenseConstantValues.GetYearsOfSupport("ACS2000-0312-ABCD-1234-ABCDEF"));
        }

        [Theory]
        [InlineData("ACS1000-0012-ABCD-1234-ABCDEF", 1)]
        [InlineData("ACS1000-1012-ABCD-1234-ABCDEF", 10)]
        public void YearsOfSupportFallBackToOneOnlyWhenUnset(string licenseKey, int years)
        {
            Assert.Equal(years, LicenseConstantValues.GetYearsOfSupport(licenseKey));
        }

        [Theory]
        [InlineData("5.12.3", "5.12.3", false)]
        [InlineData("5.12.3", "5.11.0", false)]
        [InlineData("5.12.3", "0.0.1", true)]
        public void UpgradesOnlyToNewerVersionsOrFromAReleaseToMain(string existing, string current, bool upgrading)
        {
            Assert.Equal(upgrading, UpgradableSettingHelperUtility.IsUpgradingToNewerVersion(new SoftwareVersion(existing), new SoftwareVersion(current)));
        }

        [Fact]
        public void OnlyAProviderNamedLikeTheDefaultIsInstalled()
        {
            Assert.Throws<InvalidOperationException>(() =>
                InstallSettingsProvider.SetProvider(new ClientSettings(), new MemorySettingsProvider("Other")));
        }

        [Fact]
        public void LocalizedPathsAreTheBareFolderBeforeALanguageIsActivated()
        {
            var locations = TestHost.Resolve<ILocations>();
            var paths = TestHost.Resolve<Func<ILocalizationService, ILocalizedPathService>>()(new NotYetInitializedLocalization());

            Assert.Equal(locations.ApplicationAssemblyDirectory, paths.ResourcePath);
            Assert.Equal(locations.ApplicationAssemblyDirectory, paths.ServerResourcePath);
            Assert.Equal(Path.Combine(locations.ApplicationAssemblyDirectory, "en"), paths.FallbackResourcePath);
        }

        /// <summary>A localization service before InitializeLanguageSettings has run.</summary>
        private sealed class NotYetInitializedLocalization : ILocalizationService
        {
            public string FallbackLanguageCode => "en";
            public string ActivatedLanguageCode => null;
            public string ActivatedServerLanguageCode => null;
            public string GetLanguageCodeSetting() => "en";
            public string GetServerLanguageCodeSetting() => "en";
            public void InitializeLanguageSettings() => throw new NotSupportedException();
            public void InitializeServerLanguageSettings() => throw new NotSupportedException();
        }

        private sealed class ClientSettings : ApplicationSettingsBase
        {
            [UserScopedSetting]
            [DefaultSettingValue("5")]
            public int Volume
            {
                get => (int)this[nameof(Volume)];
                set => this[nameof(Volume)] = value;
            }
        }

        private sealed class UpgradedSettings : ApplicationSettingsBase
        {
            [UserScopedSetting]
            [DefaultSettingValue("5")]
            public int Volume => (int)this[nameof(Volume)];
        }

        /// <summary>Keeps serialized values in memory, as the host's settings file would.</summary>
        private sealed class MemorySettingsProvider : SettingsProvider
        {
            private readonly Dictionary<string, object> stored = new Dictionary<string, object>();

            public MemorySettingsProvider(string name)
            {
                Name = name;
            }

            public override string Name { get; }

            public override string ApplicationName { get; set; }

            public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
            {
                var values = new SettingsPropertyValueCollection();
                foreach (SettingsProperty property in collection)
                {
                    values.Add(new SettingsPropertyValue(property)
                    {
                        SerializedValue = stored.TryGetValue(property.Name, out var value) ? value : property.DefaultValue
                    });
                }

                return values;
            }

            public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
            {
                foreach (SettingsPropertyValue value in collection)
                {
                    stored[value.Name] = value.SerializedValue;
                }
            }
        }
    }
}
