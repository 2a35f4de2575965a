namespace CA.Core.Telemetry
{
   /// <summary>
   /// Defines categories for tracking.
   /// </summary>
   public enum TrackCategory
   {
      /// <summary>
      /// User interface.
      /// </summary>
      UI,

      /// <summary>
      /// Program.
      /// </summary>
      Program,

      /// <summary>
      /// Network.
      /// </summary>
      Network,

      /// <summary>
      /// Telemetry.
      /// </summary>
      Telemetry,

      /// <summary>
      /// Unhandled exception.
      /// </summary>
      UnhandledException,

      /// <summary>
      /// The session identity.
      /// </summary>
      SessionIdentity,

      /// <summary>
      /// Network certificate.
      /// </summary>
      Certificate,

      /// <summary>
      /// Language.
      /// </summary>
      Language,

      /// <summary>
      /// User role.
      /// </summary>
      User,

      /// <summary>
      /// The help.
      /// </summary>
      Help,

      /// <summary>
      /// The device.
      /// </summary>
      Device,

      /// <summary>
      /// The database category.
      /// </summary>
      Database

   }
}
