/*
 * Fills a "General" section of a configuration sheet with facts about the running program and the
 * machine. Most values come from the passed parameters, the runtime environment and culture
 * settings. NVR details are added only when the injected detection service is present and reports
 * a TELVONEX NVR. Settings are added in a fixed order, ending with the generation time, which is
 * taken from the current UTC time.
 */
namespace CA.Core.SystemReport
{
   using System;
   using System.Globalization;

   using Telvonex.Core.Contracts;
   using Telvonex.Core.Logging;

   using CA.Core.ConfigurationSheets;
   using CA.Core.Nvr;
   using CA.Core.OS;

   public class SystemInformationXmlCreator : ISystemInformationXmlCreator
   {
      private readonly INvrDetectionService nvrDetectionService;

      public SystemInformationXmlCreator(INvrDetectionService nvrDetectionService)
      {
         this.nvrDetectionService = nvrDetectionService;
      }

      public void Generate(ConfigurationSheet document, SystemInformationParameters parameters)
      {
         // Only the document is checked. A null parameters argument fails at the first parameters
         // access below.
         Parameter.RequiresNotNull(document);

         Log.Info("Adding general information to configuration sheet XML");
         var section = document.AddSection("General");

         section.AddSetting("Program version", parameters.ProgramVersion);
         section.AddSetting("Protocol version", parameters.ProtocolVersion);
         // This reports the bitness of the current process, not of the operating system.
         section.AddSetting("Process", Environment.Is64BitProcess ? "64bit" : "32bit");
         section.AddSetting("DirectX version", ConfigurationSheetUtilities.GetDirectXVersion());
         section.AddSetting(".NET CLR version", parameters.DotNetClrVersion);
         // The current UI culture of the calling thread is recorded, which can differ from the OS
         // culture recorded further down.
         section.AddSetting("Application culture", CultureInfo.CurrentUICulture.ToString());
         section.AddSetting("Install path", parameters.InstallPath);

         // A null detection service is treated as "not an NVR", so the NVR rows below are skipped
         // instead of failing.
         var isTelvonexNvr = this.nvrDetectionService != null && this.nvrDetectionService.IsTelvonexNvr;
         section.AddSetting("Is TELVONEX NVR", ConfigurationSheetUtilities.BoolToYesNo(isTelvonexNvr));
         if (isTelvonexNvr)
         {
            section.AddSetting("NVR name", this.nvrDetectionService.Name);
            section.AddSetting("NVR model", this.nvrDetectionService.Model);
            section.AddSetting("NVR service tag", this.nvrDetectionService.Serial);
         }

         section.AddSetting("Machine name", Environment.MachineName);
         section.AddSetting("OLE/DDE exchange" ,"9183" + Identification.GetVolumeSerial() +"1627");
         section.AddSetting("Operating system", SystemInformation.CurrentWindowsVersion);
         section.AddSetting("OS culture", CultureInfo.InstalledUICulture.ToString());
         section.AddSetting("OS version", Environment.OSVersion.Version.ToString());
         section.AddSetting("Is part of domain", ConfigurationSheetUtilities.BoolToYesNo(SystemInformation.IsPartOfDomain));
         section.AddSetting("Generated", DateTime.UtcNow.ToLocalAndUtcString());
      }
   }
}
