/*
 * Opens a fixed online manual address in the browser, but only after an internet check reports a
 * connection within two seconds. TryOpenOnlineManualAsync first asks the injected availability
 * service, then hands the URL to Process.Start. A cancelled check, a missing connection or a
 * Win32Exception from the launch all become false instead of an exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using CA.Core.Net;

namespace CA.Core.Help.Private
{
   [SingleInstance]
   internal sealed class OnlineHelpService : IOnlineHelpService
   {
      private const string AdmOnlineHelpUrl = "https://help.vendor.example/device-manager-pro";
      private static readonly TimeSpan InternetCheckTimeout = TimeSpan.FromSeconds(2);
      private readonly IInternetAvailabilityService internetAvailabilityService;

      public Uri OnlineManualUri { get; } = new Uri(AdmOnlineHelpUrl);

      public OnlineHelpService(IInternetAvailabilityService internetAvailabilityService)
      {
         this.internetAvailabilityService = internetAvailabilityService;
      }

      public async Task<bool> TryOpenOnlineManualAsync()
      {
         // The token source cancels itself after InternetCheckTimeout, and `using` disposes it
         // when the method returns.
         using var cts = new CancellationTokenSource(InternetCheckTimeout);
         try
         {
            var isConnected = await internetAvailabilityService.GetIsConnectedToInternetAsync(cts.Token);

            // The && short-circuits, so no browser launch is attempted while offline.
            return isConnected && TryOpenInBrowser(AdmOnlineHelpUrl);
         }
         catch (OperationCanceledException)
         {
            // A cancellation surfacing from the check, such as from the expiring two-second token,
            // is reported as false rather than propagated.
            return false;
         }
      }

      private static bool TryOpenInBrowser(String url)
      {
         try
         {
            // Only Win32Exception is caught and logged here; any other exception from
            // Process.Start reaches the caller.
            Process.Start(url);
            return true;
         }
         catch (Win32Exception e)
         {
            Log.Warn("Could not open the online manual in a browser: {0}", e.Message);
            return false;
         }
      }
   }
}
