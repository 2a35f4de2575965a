/*
 * Carries a single flag that tells handlers whether sharing anonymous data is allowed. The flag is
 * set once at construction and is read-only afterwards.
 */
namespace CA.Core.Telemetering
{
   using System;

   public class TelemetrySettingsEventArgs : EventArgs
   {
      public TelemetrySettingsEventArgs(Boolean mayShareAnonymousData)
      {
         this.MayShareAnonymousData = mayShareAnonymousData;
      }

      public Boolean MayShareAnonymousData
      {
         get;
      }
   }
}
