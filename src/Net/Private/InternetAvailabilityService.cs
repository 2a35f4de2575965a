/*
 * Tracks whether the internet is reachable by probing HTTP endpoints whenever the network address
 * or availability changes. Start creates the HTTP client and the start-up wait, subscribes to
 * network events and runs a first check; Stop unsubscribes, cancels the running check and clears
 * the client and the wait. Each check replaces and cancels the previous one through the shared cts
 * field, so only the latest can finish. The first result completes tcs, which
 * GetIsConnectedToInternetAsync awaits, and changes are reported through
 * IsConnectedToInternetChanged from a thread-pool thread.
 */
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Core.Threading.CrashOnFaulted;
using CA.Core.FeatureToggling;
using CA.Core.Lifecycle;
using CA.Core.Threading;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Net.Private
{
    [SingleInstance]
    internal class InternetAvailabilityService : IInternetAvailabilityService, IStartableService, IStoppableService
    {
        public event EventHandler<EventArgs<bool>> IsConnectedToInternetChanged;

        public bool IsConnectedToInternet
        {
            get
            {
                // ForceOnline wins over everything, ForceOffline wins over the measured state, and
                // with neither flag set the measured state is returned.
                return (!DevelopmentFeatures.ForceOffline && isConnectedToInternet) || DevelopmentFeatures.ForceOnline;
            }
        }

        public async Task<bool> GetIsConnectedToInternetAsync(CancellationToken ct)
        {
            // The wait is read into a local because Stop may clear the field meanwhile; before
            // Start or after Stop the current value is returned at once.
            var completionSource = tcs;
            if (completionSource != null)
            {
                await completionSource.Task.WithCancellation(ct);
                ct.ThrowIfCancellationRequested();
            }

            return IsConnectedToInternet;
        }

        public void Start()
        {
            tcs = new TaskCompletionSource<bool>(false);
            // Each ping is bounded by this timeout; a ping that runs longer throws and counts as
            // failed.
            client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(7)
            };
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            CheckInternetConnection();
        }

        public void Stop()
        {
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;

            // Exchange takes the source out of the field, so it is cancelled and disposed by one
            // caller only, never also by a concurrent check.
            var currentCts = Interlocked.Exchange(ref cts, null);
            currentCts?.Cancel();
            currentCts?.Dispose();

            client.CancelPendingRequests();
            client.Dispose();
            client = null;
            tcs = null;
        }

        public void CheckInternetConnectionIfOffline()
        {
            // Reads the measured field, so the development overrides do not suppress a recheck.
            if (!isConnectedToInternet)
            {
                CheckInternetConnection();
            }
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            CheckInternetConnection();
        }

        private void CheckInternetConnection()
        {
            var newCts = new CancellationTokenSource();
            var ct = newCts.Token;
            // The new source is installed before the old one is cancelled; an earlier check sees
            // its token cancelled and stops at its next await.
            var currentCts = Interlocked.Exchange(ref cts, newCts);
            currentCts?.Cancel();
            currentCts?.Dispose();
            Task.Run(() => CheckInternetConnectionAsync(ct), ct).CrashOnFaulted();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Losing the network marks the state offline at once, before the new check reports.
            if (!e.IsAvailable)
            {
                isConnectedToInternet = false;
            }

            CheckInternetConnection();
        }

        private async Task CheckInternetConnectionAsync(CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }

            // With no usable interface, or after Stop has cleared the client, the state becomes
            // offline and the event is raised even if it was already offline.
            if (!IsNetworkAvailable() || client == null)
            {
                isConnectedToInternet = false;
                tcs?.TrySetResult(false);
                IsConnectedToInternetChanged?.Invoke(this, new EventArgs<bool>(IsConnectedToInternet));
                return;
            }

            // A newer check cancelling this token during the delay ends this one before any
            // request is sent.
            await Task.Delay(500, ct);
            var legacyPingTask = PingAddressAsync(OldLicensePingUrl, ct);
            // When ACSP is off, both pings target the same legacy address.
            var acsPingTask = PingAddressAsync(GetPingUrl(), ct);

            var pingResults = await Task.WhenAll(legacyPingTask, acsPingTask);

            // Offline only when both pings fail; a successful ping has already set the state and
            // completed the wait itself.
            if (pingResults.All(s => !s))
            {
                isConnectedToInternet = false;
                tcs?.TrySetResult(false);
                IsConnectedToInternetChanged?.Invoke(this, new EventArgs<bool>(IsConnectedToInternet));
            }
        }

        /// <summary>
        /// Requires at least one interface that is up and is neither loopback, tunnel, the loopback
        /// adapter, nor named or described as virtual; failing to list interfaces counts as no
        /// network.
        /// </summary>
        private static bool IsNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Log.Warn($"Network is not available");
                return false;
            }

            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var ni in networkInterfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up
                        && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && !ni.Description.Contains("virtual", StringComparison.OrdinalIgnoreCase)
                        && !ni.Name.Contains("virtual", StringComparison.OrdinalIgnoreCase)
                        && !ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (NetworkInformationException ex)
            {
                Log.Warn($"Failed retrieving network interfaces. {ex}");
            }

            return false;
        }

        /// <summary>
        /// Any HTTP response, including an error status, counts as reachable; only exceptions such
        /// as a timeout, cancellation or DNS failure count as a failure. Every success completes the
        /// start-up wait; the change event is raised only on a switch from offline to online.
        /// </summary>
        private async Task<bool> PingAddressAsync(string url, CancellationToken ct)
        {
            try
            {
                await client.GetAsync(new Uri(url), HttpCompletionOption.ResponseHeadersRead, ct);
                if (!IsConnectedToInternet)
                {
                    isConnectedToInternet = true;
                    tcs?.TrySetResult(true);
                    IsConnectedToInternetChanged?.Invoke(this, new EventArgs<bool>(true));
                    return true;
                }

                tcs?.TrySetResult(true);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private const string OldLicensePingUrl = "http://vendor.example/licenses/ping";

        private const string AcsInventoryProdUrl = "https://inventory-prod.example";
        private const string AcsInventoryStageUrl = "https://inventory-stage.example";

        private static string GetPingUrl()
        {
            if (DevelopmentFeatures.ACSP)
            {
                return DevelopmentFeatures.CloudStaging ? AcsInventoryStageUrl : AcsInventoryProdUrl;
            }

            return OldLicensePingUrl;
        }

        /// <summary>
        /// Null before Start and after Stop; a running check tests it before pinging.
        /// </summary>
        private HttpClient client;

        private CancellationTokenSource cts;
        
        private TaskCompletionSource<bool> tcs;

        private bool isConnectedToInternet;
    }
}
