using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.ApplicationSettings;
using CA.Core.ConfigurationSheets;
using CA.Core.Nvr;
using CA.Core.OS;
using System;
using System.Globalization;
using WindowsClientApi.Common.Versions;

namespace CA.Core.SystemReport.Private
{
    /// <summary>
    /// Creates XML for general system report configuration sheet (Configuration.xsheet)
    /// Example:
    /// <Section name="General">
    ///   <Setting name="Program version" value="3.0" />
    ///   <Setting name="Process" value="32bit" />
    ///   <Setting name="DirectX version" value="10.1" />
    ///   <Setting name=".NET CLR version" value="2.0.50727.1433" />
    ///   <Setting name="Install path" value="C:\Program Files (x86)\Telvonex Communications\Telvonex Camera Station Client\" />
    ///   <!-- ... -->
    ///   <Setting name="NVR name" value="NVRNAME" />
    ///   <Setting name="NVR model" value="XNV-6121" />
    ///   <Setting name="NVR service tag" value="ABC1234" />
    ///   <!-- ... -->
    ///   <Setting name="Machine name" value="MACHINENAME" />
    ///   <Setting name="Operating system" value="Microsoft Windows 7 Professional, 64-bit, SP 1" />
    ///   <Setting name="OS culture" value="sv-SE" />
    ///   <Setting name="OS version" value="6.1.7601.65536" />
    ///   <Setting name="Generated" value="2014-05-02 07:43:23 (2014-05-02 10:43:23 UTC)" />
    /// </Section>
    /// </summary>
    public class SystemInformationXmlCreator : ISystemInformationXmlCreator
    {
        private readonly INvrDetectionService nvrDetectionService;
        private readonly IDotNetVersion dotNetVersion;
        private readonly IProtocolVersion protocolVersion;
        private readonly IProductInformation productInformation;

        public SystemInformationXmlCreator(
            INvrDetectionService nvrDetectionService,
            IDotNetVersion dotNetVersion,
            IProtocolVersion protocolVersion,
            IProductInformation productInformation)
        {
            this.nvrDetectionService = nvrDetectionService;
            this.dotNetVersion = dotNetVersion;
            this.protocolVersion = protocolVersion;
            this.productInformation = productInformation;
        }

        /// <summary>
        /// Generates configuration new sheet from a xml sheet document.
        /// </summary>
        /// <param name="document">Configuration sheet document.</param>
        /// <param name="applicationLanguage">Current application language.</param>
        public void Generate(ConfigurationSheet document, string applicationLanguage)
        {
            Parameter.RequiresNotNull(document, nameof(document));

            Log.Info("Adding general information to configuration sheet XML");

            var general = document.AddSection("General");
            general.AddSetting("Program version", productInformation.ProductVersion);
            general.AddSetting("Protocol version", protocolVersion.Version.ToString());
            // This reports the bitness of this process, which can differ from the bitness of the
            // operating system.
            general.AddSetting("Process", Environment.Is64BitProcess ? "64bit" : "32bit");
            general.AddSetting("DirectX version", ConfigurationSheetUtilities.GetDirectXVersion());
            general.AddSetting(".NET CLR version", dotNetVersion.GetInstalledVersion());
            general.AddSetting("Application language", applicationLanguage);
            general.AddSetting("Install path", AppContext.BaseDirectory);
            var isTelvonexNvr = nvrDetectionService.IsTelvonexNvr;
            general.AddSetting("Is TELVONEX NVR", ConfigurationSheetUtilities.BoolToYesNo(isTelvonexNvr));
            // The NVR name, model and service tag are written only on detected NVR hardware. The
            // order of the settings is the order they appear in the sheet.
            if (isTelvonexNvr)
            {
                general.AddSetting("NVR name", nvrDetectionService.Name);
                general.AddSetting("NVR model", nvrDetectionService.Model);
                general.AddSetting("NVR service tag", nvrDetectionService.Serial);
            }

            general.AddSetting("Machine name", Environment.MachineName);
            general.AddSetting("OLE/DDE exchange", "9183" + Identification.GetVolumeSerial().ToString() + "1627");
            general.AddSetting("Operating system", SystemInformation.CurrentWindowsVersion);
            general.AddSetting("OS culture", CultureInfo.InstalledUICulture.ToString());
            general.AddSetting("OS version", Environment.OSVersion.Version.ToString());
            general.AddSetting("Is part of domain", ConfigurationSheetUtilities.BoolToYesNo(SystemInformation.IsPartOfDomain));
            // This is captured in UTC and shown as local time followed by UTC.
            general.AddSetting("Generated", DateTime.UtcNow.ToLocalAndUtcString());
        }
    }
}
