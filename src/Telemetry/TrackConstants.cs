/*
 * Holds the telemetry string values in one static class of public constants, so every caller uses
 * the same spelling for each name. Each value equals its member's name except four, where renaming
 * the member leaves the string unchanged.
 */
namespace CA.Core.Telemetry
{
   /// <summary>
   /// This class defines the constants used to track any telemetry.
   /// </summary>
   public static class TrackConstants
   {
      /// <summary>
      /// Being const, these values are copied into calling assemblies at compile time, so changing
      /// a value needs those assemblies rebuilt to pick it up.
      /// </summary>
      public const string ValueOld = "ValueOld";
      public const string ValueNew = "ValueNew";
      public const string Path = "Path";
      public const string Time = "Time";

      // Seen in User Profile
      public const string LanguageChange = "LanguageChange";
      public const string LanguageCode = "LanguageCode";

      // Seen in Tab operations
      public const string TabMove = "TabMove";
      public const string TabAdd = "TabAdd";
      public const string TabRemove = "TabRemove";
      public const string TabGroupId = "TabGroupId";
      public const string TabCount = "TabCount";

      // Seen in Main UI
      public const string ServerConnectionStateChanged = "ServerConnectionStateChanged";

      // Seen in network certificate
      public const string CertificateAuthorityImport = "CertificateAuthorityImport";

      public const string CertificateAuthorityGenerate = "CertificateAuthorityGenerate";

      public const string DotxEnable = "DotxEnable";
      public const string HttpsEnableAdmCert = "HttpsEnableAdmCert"; //ADM HTTPS enabled
      public const string HttpsEnableUserCert = "HttpsEnableUserCert"; //User send certification success

      public const string TelemetryEnable = "TelemetryEnable";
      public const string TelemetryDisable = "TelemetryDisable";
      public const string TelemetryOverflow = "TelemetryOverflow";
      /// <summary>
      /// The value is DroppedMessages, not OverflowCount, so a text search for one will not find
      /// the other.
      /// </summary>
      public const string OverflowCount = "DroppedMessages";
      /// <summary>
      /// This value and the next drop the Overflow prefix of their member names.
      /// </summary>
      public const string OverflowTimeLimit = "TimeLimit";
      public const string OverflowMessageLimit = "MessageLimit";

      public const string ProgramStart = "ProgramStart";
      public const string ProgramStop = "ProgramStop";

      public const string Theme = "Theme";
      public const string ThemeSelected = "ThemeSelected";

      public const string UserLogOn = "UserLogOn";
      public const string UserLogOff = "UserLogOff";
      public const string UserRole = "UserRole";

      public const string HelpOpen = "HelpOpen";

      // device events
      public const string DeviceAddFail = "DeviceAddFail";
      public const string DeviceModel = "DeviceModel";
      /// <summary>
      /// The value is DeviceError, without the Message suffix of the member name.
      /// </summary>
      public const string DeviceErrorMessage = "DeviceError";
      
      //Backup events
      public const string DatabaseBackupValidationFail = "DatabaseBackupValidationFail";

      /// <summary>
      /// Like ValueOld and ValueNew above, this pair differs only in its final word.
      /// </summary>
      public const string ClientSwitchOld = "ClientSwitchOld";
      public const string ClientSwitchNew = "ClientSwitchNew";
   }
}
