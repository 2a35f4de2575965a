/*
 * Gathers product identity, instrumentation key, enable flag and a persistent track id for the
 * telemetry setup, all computed once in the constructor. Values come from the product information,
 * the entry assembly's file version, the OS version, the registry and a file in the temp folder.
 * Client contexts use per-user registry locations, falling back to per-machine ones for the enable
 * flag, while server contexts use per-machine locations. The track id is kept per user in both
 * cases.
 */
namespace CA.Core.Telemetry
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    using CA.Core.ApplicationSettings;
    using CA.Core.Telemetry.Private;
    using CA.Core.Text;

    using Microsoft.Win32;

    using Telvonex.Core.Logging;

    public class TrackContext : ITrackContext
    {
        /// <summary>
        /// Keys chosen by GetInstrumentationKey from the product and the build kind: debug, test or
        /// production.
        /// </summary>
        private static readonly string AcmInsightsDevInstrumentationKey = "ACM_DEV_INSTRUMENTATION_KEY"; // Camera Management - Development
        private static readonly string AcsInsightsDevInstrumentationKey = "ACS_DEV_INSTRUMENTATION_KEY"; // Camera Station - Development

        private static readonly string AcmInsightsTestInstrumentationKey = "ACM_TEST_INSTRUMENTATION_KEY"; // Camera Management - Test
        private static readonly string AcsInsightsTestInstrumentationKey = "ACS_TEST_INSTRUMENTATION_KEY"; // Camera Station - Test

        private static readonly string AcmInsightsProdInstrumentationKey = "ACM_PROD_INSTRUMENTATION_KEY"; // Camera Management - Production
        private static readonly string AcsInsightsProdInstrumentationKey = "ACS_PROD_INSTRUMENTATION_KEY"; // Camera Station - Production

        /// <summary>
        /// Fixed prefix of the temp file that stores the track id; ProductSubName is appended to
        /// it.
        /// </summary>
        private static readonly string TrackIdFileName = "C5B7BEDB-1FD8-4021-B0B7-BB837092715F";

        private static readonly string TrackIdRegName = "TrackId";                                          // HKEY_CURRENT_USER
        private static readonly string TelemetryKeyName = "Telemetry";                                      // HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE
        private static readonly string TelvonexUserRegKey = @"HKEY_CURRENT_USER\SOFTWARE\Telvonex Communications";  // This is per user
        private static readonly string TelvonexMachineRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Telvonex Communications"; // This is per machine

        private readonly IProductInformation product;
        private TrackType trackType;

        public TrackContext(IProductInformation product, TrackType trackType)
        {
            this.product = product;
            // Everything is computed here once; only IsEnabledByConfig can change later, through
            // SetIsEnabledByConfig.
            SetPropertyValues(trackType);
        }

        public string TrackIdRegPath { get; private set; }

        public bool IsEnabledByConfig { get; private set; }

        public string InstrumentationKey { get; private set; }

        public string TrackId { get; private set; }
        
        public string UserAgent { get; private set; }
        
        public string ProgramVersion { get; private set; }

        public string ProductVersion { get; private set; }
        
        public string ProductName { get; private set; }
        
        public string ProductSubName { get; private set; }
        
        public string CompanyName { get; private set; }
        
        public string OperatingSystem { get; private set; }

        /// <summary>
        /// Uses the same per-user or per-machine choice as the enable flag, so fatal-exception
        /// counters for a client are kept per user.
        /// </summary>
        public string FatalRegPath()
        {
            if (trackType == TrackType.Client)
            {
                return Txt.I($@"{TelvonexUserRegKey}\{ProductSubName}");
            }
            else
            {
                return Txt.I($@"{TelvonexMachineRegKey}\{ProductSubName}");
            }
        }

        public void SetIsEnabledByConfig(bool isEnable)
        {
            // Writes 1 or 0 to the location GetIsEnabledByConfig reads last for this track type,
            // so the choice also takes effect on the next start.
            string regPath = Txt.I($@"{TelvonexMachineRegKey}\{ProductSubName}");
            if (trackType == TrackType.Client)
            {
                regPath = Txt.I($@"{TelvonexUserRegKey}\{ProductSubName}");
            }

            TelemetryRegistryWrapper.SetValue(regPath, TelemetryKeyName, isEnable ? 1 : 0);
            IsEnabledByConfig = isEnable;
        }
       
        private void SetPropertyValues(TrackType trackType)
        {
            // Order matters: trackType and ProductSubName must be set before GetIsEnabledByConfig
            // and GetTrackId, which build registry paths from them, and UserAgent depends on both
            // names. For product X version 2.1 as a client, ProductSubName is "X Client",
            // ProductVersion is "2.1 Client" and UserAgent is "X Client 2.1 Client".
            this.trackType = trackType;
            string trackTypeString = trackType == TrackType.Client ? " Client" : " Server";
            InstrumentationKey = GetInstrumentationKey();
            ProgramVersion = GetProgramVersion();
            ProductVersion = product.ProductVersion + trackTypeString;
            ProductName = product.ProductName;
            ProductSubName = product.ProductName + trackTypeString;
            CompanyName = product.CompanyName;
            UserAgent = $"{ProductSubName} {ProductVersion}";
            OperatingSystem = Environment.OSVersion.ToString();
            IsEnabledByConfig = GetIsEnabledByConfig();
            TrackId = GetTrackId();
        }

        private string GetTrackId()
        {
            // The temp file takes precedence over the registry. When the file is missing or blank,
            // the registry value is used, or a new GUID if that is blank too, and the result is
            // written back to the file.
            string trackIdFile = Path.Combine(Path.GetTempPath(), TrackIdFileName + ProductSubName);
            TrackIdRegPath = Txt.I($@"{TelvonexUserRegKey}\{ProductSubName}");

            string trackId = null;
            string trackIdRegValue = (string)TelemetryRegistryWrapper.GetValue(TrackIdRegPath, TrackIdRegName, default(string));
            
            if (File.Exists(trackIdFile))
            {
                trackId = File.ReadAllText(trackIdFile);
            }

            if (string.IsNullOrWhiteSpace(trackId))
            {
                if (!string.IsNullOrWhiteSpace(trackIdRegValue))
                {
                    trackId = trackIdRegValue;
                }
                else
                {
                    trackId = Guid.NewGuid().ToString();
                    Log.Info($"Creating new tack id {trackId}");
                }

                File.WriteAllText(trackIdFile, trackId);
            }

            // Keeps the registry in step with the file, so either one can restore the id if the
            // other is lost.
            if (trackId != trackIdRegValue)
            {
                TelemetryRegistryWrapper.SetValue(TrackIdRegPath, TrackIdRegName, trackId);
            }

            Log.Info($"Using track id {trackId}");
            return trackId;
        }

        private bool GetIsEnabledByConfig()
        {
            // The machine value defaults to 1, so reporting is on unless turned off; for a client,
            // the user value overrides it and defaults to the machine value. Only exactly 1 counts
            // as enabled, so a stored 2 disables reporting.
            int isEnabled = (int)TelemetryRegistryWrapper.GetValue(Txt.I($@"{TelvonexMachineRegKey}\{ProductSubName}"), TelemetryKeyName, 1);

            if (trackType == TrackType.Client)
            {
                isEnabled = (int)TelemetryRegistryWrapper.GetValue(Txt.I($@"{TelvonexUserRegKey}\{ProductSubName}"), TelemetryKeyName, isEnabled);
            }

            return isEnabled == 1;
        }

        private static string GetProgramVersion()
        {
            // Taken from the entry assembly's file version, not from the product information.
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        }

        private string GetInstrumentationKey()
        {
            // Camera management products get one set of keys and every other product gets the
            // other; within each set, a debug build wins over the production check.
            if (product.TelvonexProduct == TelvonexProduct.TelvonexCameraManagement)
            {
                if (Build.IsDebug)
                {
                    Log.Info("Using Dev telemetry key");
                    return AcmInsightsDevInstrumentationKey;
                }
                else if (IsProduction())
                {
                    Log.Info("Using Production telemetry key");
                    return AcmInsightsProdInstrumentationKey;
                }
                else
                {
                    Log.Info("Using test telemetry key");
                    return AcmInsightsTestInstrumentationKey;
                }
            }
            else
            {
                if (Build.IsDebug)
                {
                    Log.Info("Using Dev telemetry key");
                    return AcsInsightsDevInstrumentationKey;
                }
                else if (IsProduction())
                {
                    Log.Info("Using Production telemetry key");
                    return AcsInsightsProdInstrumentationKey;
                }
                else
                {
                    Log.Info("Using test telemetry key");
                    return AcsInsightsTestInstrumentationKey;
                }
            }
        }

        private bool IsProduction()
        {
            // A version counts as production when it parses and its major part is not 0: "2.1.0"
            // is production, while "0.9" or an unparsable string selects the test key.
            if (Version.TryParse(product.ProductVersion, out Version tmpVersion) && tmpVersion.Major != 0)
            {
                return true;
            }

            return false;
        }
    }

    public enum TrackType
    {
        /// <summary>
        /// Client selects per-user registry locations and the " Client" suffix; any other value is
        /// handled as a server.
        /// </summary>
        Client,
        Server
    }
}
