/*
 * Supplies the fixed settings a telemetry instance runs with: instrumentation key, product and
 * program identity strings, a per-installation track id, message-limiter values and the extra
 * processors to attach. All values are computed once in the constructor from IProductInformation,
 * the environment and the registry. Getting the track id also reads, and may write, a file in the
 * temp folder and a registry value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Telemetry;
using CA.Core.ApplicationSettings;
using CA.Core.Extensions.System;
using CA.Core.Telemetring.Private;
using CA.Core.Telemetring.Private.TelemetryProcessors;

namespace CA.Core.Telemetring
{
    [SingleInstance]
    public class TelemetryContext : ITelemetryContext, ITelemetryContextSpy
    {
        private readonly ITelemetryRegistryIO telemetryRegistryIO;
        /// <summary>
        /// Registry value name under which the track id is mirrored.
        /// </summary>
        private readonly string trackIdRegName = "TrackId";
        /// <summary>
        /// Acm keys serve TelvonexCameraManagement and Acs keys serve every other product, each in
        /// dev, test and production forms chosen by GetInstrumentationKey.
        /// </summary>
        private static readonly string AcmInsightsDevInstrumentationKey = "<ACM_DEV_INSTRUMENTATION_KEY>";
        private static readonly string AcsInsightsDevInstrumentationKey = "<ACS_DEV_INSTRUMENTATION_KEY>";

        private static readonly string AcmInsightsTestInstrumentationKey = "<ACM_TEST_INSTRUMENTATION_KEY>";
        private static readonly string AcsInsightsTestInstrumentationKey = "<ACS_TEST_INSTRUMENTATION_KEY>";

        private static readonly string AcmInsightsProdInstrumentationKey = "<ACM_PROD_INSTRUMENTATION_KEY>";
        private static readonly string AcsInsightsProdInstrumentationKey = "<ACS_PROD_INSTRUMENTATION_KEY>";

        /// <summary>
        /// Fixed file name in the user's temp folder that holds the track id.
        /// </summary>
        private static string TrackIdFileName => "C5B7BEDB-1FD8-4021-B0B7-BB837092715F";
        public TelemetryContext(IProductInformation productInformation, ITelemetryRegistryIO telemetryRegistryIO)
        {
            this.telemetryRegistryIO = telemetryRegistryIO;
            InstrumentationKey = GetInstrumentationKey(productInformation.TelvonexProduct, productInformation.ProductVersion);
            // ProductVersion and ProductName both append the product type name. Example: version
            // "2.1" on a Client gives "2.1 Client". UserAgent joins the name and the version.
            ProductVersion = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1}",
                productInformation.ProductVersion,
                productInformation.TelvonexProductType);
            OperatingSystem = Environment.OSVersion.ToString();
            ProgramVersion = GetProgramVersion();
            ProductName = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1}",
                productInformation.ProductName,
                productInformation.TelvonexProductType);
            UserAgent = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1}",
                ProductName,
                ProductVersion);
            ProductType = productInformation.TelvonexProductType;
            // Keyed by the TelemetryProperty enum names, the same naming Telemetry.Event uses for
            // its keys.
            CustomProperties.Add(TelemetryProperty.ProgramVersion.ToString(), ProgramVersion);
            CustomProperties.Add(TelemetryProperty.ProductName.ToString(), ProductName);
            TrackId = GetTrackId();
        }
        public string InstrumentationKey { get; }

        public string TrackId { get; }
        public string UserAgent { get; }
        public string ProgramVersion { get; }
        public string ProductVersion { get; }
        public string ProductName { get; }
        public virtual TelvonexProductType ProductType { get; }
        public string OperatingSystem { get; }

        /// <summary>
        /// Limiter values handed to the instance: always on, with 100 messages over a one-minute
        /// span.
        /// </summary>
        public bool MessageLimiterActive => true;

        public int MessageLimiterMaxMessages => 100;

        public TimeSpan MessageLimiterOvertimeSpan => TimeSpan.FromMinutes(1);

        public IDictionary<string, string> CustomProperties { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Each call returns a new array holding a new TelemetryFileLogger bound to this context.
        /// </summary>
        public IExtendedTelemetryProcessor[] GetCustomExtendedTelemetryProcessor()
        {
            return new IExtendedTelemetryProcessor[] { new TelemetryFileLogger(this) };
        }
        private static string TrackIdFilePath => Path.Combine(Path.GetTempPath(), TrackIdFileName);

        /// <summary>
        /// A temp file holding a valid GUID takes priority. Otherwise the registry id is used, and
        /// a new GUID is created only when both are empty; the chosen id is then written to the
        /// file. The id is copied into the registry whenever it differs. Example: with no file and
        /// G in the registry, the file gets G and the registry is not touched.
        /// </summary>
        private string GetTrackId()
        {
            var tempFileTrackId = Guid.Empty;
            var regTrackId = telemetryRegistryIO.GetGuidValue(trackIdRegName);

            if(File.Exists(TrackIdFilePath))
            {
                // Content that is not a GUID is treated like a missing file and is overwritten
                // below.
                if(Guid.TryParse(File.ReadAllText(TrackIdFilePath), out Guid localFileTrackId))
                {
                    tempFileTrackId = localFileTrackId;
                }
            }

            if (tempFileTrackId.IsEmpty()) // TrackId does not exist
            {
                if (!regTrackId.IsEmpty())
                {
                    // Get regTrackId from registry old location.
                    tempFileTrackId = regTrackId;
                }
                else
                {
                    // Get TrackId
                    tempFileTrackId = Guid.NewGuid();
                    Log.Info($"Creating new track id {tempFileTrackId.ToString()}");
                }
                File.WriteAllText(TrackIdFilePath, tempFileTrackId.ToString());
            }
            // Migrate trackId to reg
            if (tempFileTrackId != regTrackId)
            {
                telemetryRegistryIO.SetValue(trackIdRegName, tempFileTrackId);
            }

            Log.Info($"Using track id {tempFileTrackId.ToString()}");
            return tempFileTrackId.ToString();
        }

        private static string GetProgramVersion()
        {
            // File version of the entry executable, not of this library.
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Debug builds always get the dev key. Release builds get the production key when
        /// IsProduction accepts the version, and the test key otherwise.
        /// </summary>
        private static string GetInstrumentationKey(TelvonexProduct telvonexProduct, string productVersion)
        {   if (telvonexProduct == TelvonexProduct.TelvonexCameraManagement) {
                if(Build.IsDebug)
            {
                    Log.Info("Using Dev telemetry key");
                    return AcmInsightsDevInstrumentationKey;
            }
            else if(IsProduction(productVersion))
            {
                    Log.Info("Using Production telemetry key");
                    return AcmInsightsProdInstrumentationKey;
            }
            else
            {
                    Log.Info("Using test telemetry key");
                    return AcmInsightsTestInstrumentationKey;
                    
            }
                } else {
                if (Build.IsDebug)
                {
                    Log.Info("Using Dev telemetry key");
                    return AcsInsightsDevInstrumentationKey;
                }
                else if (IsProduction(productVersion))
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

        /// <summary>
        /// Returns weather the product version is production or test
        /// </summary>
        /// <param name="productVersion">The product version string</param>
        /// <returns>True if production, false if test</returns>
        private static bool IsProduction(string productVersion)
        {
            // Example: "2.1.0" has major 2, so it counts as production; "0.9" or an unparsable
            // string counts as test.
            if(Version.TryParse(productVersion, out Version ver) && ver.Major != 0)
            {
                return true;
            }
            return false;
        }
    }
}
