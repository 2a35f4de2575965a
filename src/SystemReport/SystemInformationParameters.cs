/*
 * Holds four strings that are set once through the constructor and cannot be changed afterwards.
 * SystemInformationXmlCreator.Generate reads them into the "General" section. None of the values
 * are checked, so null or empty strings pass through as given.
 */
namespace CA.Core.SystemReport
{
   public class SystemInformationParameters
   {
      public SystemInformationParameters(string programVersion, string protocolVersion, string dotNetClrVersion, string installPath)
      {
         this.ProgramVersion = programVersion;
         this.ProtocolVersion = protocolVersion;
         this.DotNetClrVersion = dotNetClrVersion;
         this.InstallPath = installPath;
      }

      public string ProgramVersion
      {
         get;
      }
      public string ProtocolVersion
      {
         get;
      }
      public string DotNetClrVersion { get; }

      public string InstallPath { get; }
   }
}
