namespace CA.Core.SystemReport.Plugins.Private
{
   using System.Text.RegularExpressions;

   /// <summary>
   /// Holds constant and properties for
   /// all classes in the SystemReports
   /// plugin namespace.
   /// </summary>
   public static class SystemReportConstants
   {
      /// <summary>
      /// Compiled, culture-invariant and case-insensitive, so "A.LOG" matches too.
      /// </summary>
      private // to make DefaultOptions visible only in this class
         const RegexOptions DefaultOptions = RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase;

      public static string ErrorLogFileName => "logs_error.txt";

      /// <summary>
      /// Each access builds a new Regex. Matches "x.log" and "x.log.3", but not "x.log.old".
      /// </summary>
      public static Regex LogFileRegex => new Regex(@".*\.log(\.[0-9]+)?$", DefaultOptions);
      /// <summary>
      /// Matches "x.log", "x.log.3" and "x.json", but not "x.log.old".
      /// </summary>
      public static Regex LogOrJsonFileRegex => new Regex(@".*\.log(\.[0-9]+)?$|.*\.json$", DefaultOptions);
      public static Regex MiniDumpRegex => new Regex(@".*MiniDump.*\.dmp(\.[0-9]+)?$", DefaultOptions);
      public static Regex EventLogRegex => new Regex(@"^.*(Evt)$", DefaultOptions);
      /// <summary>
      /// Unanchored, so "log.txt" also matches names that contain it, such as "changelog.txt".
      /// </summary>
      public static Regex UpdateServiceAgentLogRegex => new Regex(@"log\.txt|TELVONEXUpdateServiceAgentSetup_.*\.txt|setup_.*\.txt", DefaultOptions);
   }
}
