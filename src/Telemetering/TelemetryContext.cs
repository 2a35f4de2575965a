namespace CA.Core.Telemetering
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Telvonex.Telemetry;
    using CA.Core.ApplicationSettings;
    using CA.Core.Common;
    using CA.Core.OS;
    using CA.Core.Telemetering.Models;
    using CA.Core.Telemetering.Private;
    using CA.Core.Telemetering.Private.TelemetryProcessors;

    /// <summary>
    /// Class that stores the telemetry context that has been used in CA.Core for release
    /// </summary>
    [SingleInstance]
    public class TelemetryContext : ITelemetryContext, IExtendedTelemetryContext
    {
        /// <summary>
        /// The ACS Insights development instrumentation key
        /// </summary>
        /// <remarks>Warning: When changing this key we also need to change the following
        ///     - RemotingLogin.xaml\Remote.config.xml (RemotingLogin_Quick.xaml)
        ///     - Program.cs (Desktop\MainFrame)
        ///     - MainFrameStarter.cs (Shell\MainFrameStarter.cs)
        ///     - Telemetering.cs (Shell\Telemetering.cs)
        ///     - Telemetering.cs (Administrator.Program\Telemetering.cs)</remarks>
        private static readonly string AcsInsightsDevInstrumentationKey = "<dev-instrumentation-key>";

        /// <summary>
        /// The ACS Insights test instrumentation key
        /// </summary>
        /// <remarks>Warning: When changing this key we also need to change the following
        ///     - RemotingLogin.xaml\Remote.config.xml (RemotingLogin_Quick.xaml)
        ///     - Program.cs (Desktop\MainFrame)
        ///     - MainFrameStarter.cs (Shell\MainFrameStarter.cs)
        ///     - Telemetering.cs (Shell\Telemetering.cs)
        ///     - Telemetering.cs (Administrator.Program\Telemetering.cs)</remarks>
        private static readonly string AcsInsightsTestInstrumentationKey = "<test-instrumentation-key>";

        /// <summary>
        /// The ACS Insights production instrumentation key
        /// </summary>
        /// <remarks>Warning: When changing this key we also need to change the following
        ///     - RemotingLogin.xaml\Remote.config.xml (RemotingLogin_Quick.xaml)
        ///     - Program.cs (Desktop\MainFrame)
        ///     - MainFrameStarter.cs (Shell\MainFrameStarter.cs)
        ///     - Telemetering.cs (Shell\Telemetering.cs)
        ///     - Telemetering.cs (Administrator.Program\Telemetering.cs)</remarks>
        private static readonly string AcsInsightsProdInstrumentationKey = "<prod-instrumentation-key>";

        private readonly string trackIdRegName = "TrackId";
        private readonly ITelemetryRegistryIO telemetryRegistryIO;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryContext"/> class.
        /// </summary>
        /// <param name="productInformation">The application settings.</param>
        /// <param name="telemetryRegistryIO">The telemetry registry I/O</param>
        /// <param name="guidHelpers">The guid helpers</param>
        public TelemetryContext(IProductInformation productInformation, ITelemetryRegistryIO telemetryRegistryIO, IGuidHelpers guidHelpers)
        {
            this.telemetryRegistryIO = telemetryRegistryIO;
            this.InstrumentationKey = GetInstrumentationKey(productInformation.ProductVersion);
            // ProductVersion keeps the product type appended after the raw version, so it is no
            // longer a parseable version; the raw productInformation.ProductVersion is used for
            // key selection.
            this.ProductVersion = string.Format(CultureInfo.InvariantCulture, "{0} {1}", productInformation.ProductVersion, productInformation.TelvonexProductType);
            this.OperatingSystem = Environment.OSVersion.ToString();

            this.ProgramVersion = GetProgramVersion();
            this.ProductName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", productInformation.ProductName, productInformation.TelvonexProductType);
            // ProductName and ProductVersion both already end with the product type, so the user
            // agent repeats it, e.g. "Name Type 2.1.0 Type"; ProductName must be set before this
            // line.
            this.UserAgent = string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.ProductName, this.ProductVersion);
            this.ProductType = productInformation.TelvonexProductType;

            // Dictionary.Add throws on a duplicate key, so these two entries must only be added
            // once per instance; the class is registered as a single instance.
            this.CustomProperties.Add(TelemetryProperty.ProgramVersion.ToString(), this.ProgramVersion);
            this.CustomProperties.Add(TelemetryProperty.ProductName.ToString(), this.ProductName);

            // Read before the new id is computed so the old value can still be compared and
            // reported after the stored value is overwritten.
            this.PreviousTrackId = telemetryRegistryIO.GetUserId() ?? Guid.Empty.ToString();
            // The track id is derived from a hash of the machine identifier, so the same machine
            // yields the same id across runs and installs; it is not random per process.
            this.TrackId = guidHelpers
                     .CreateType3Guid(SensitiveTelemetryPropertyValue.ComputeHash(Identification.MachineIdentifier)).ToString();

            // The stored id is only rewritten when it differs, so a machine whose identifier stays
            // the same does not write on every start and reports no change. The PreviousTrackId
            // recorded in the message is the value read before this write.
            if (this.PreviousTrackId != this.TrackId)
            {
                // Now after we have computed a new TrackId, we store it in the registry
                telemetryRegistryIO.SetUserId(this.TrackId);
                // Queued as a pre-initialized message because this constructor runs while the
                // telemetry pipeline is being set up, before ordinary messages can be sent.
                Telemetry.AddPreInitializedMessage(new TelemetryRecord
                {
                    Category = TelemetryCategory.Program,
                    Label = "TelemetryTrackIdChanged",
                    Properties = new TelemetryProperties
                    {
                        { TelemetryProperty.PreviousTrackId, this.PreviousTrackId }
                    },
                });
            }
        }

        /// <summary>
        /// Gets the instrumentation key.
        /// </summary>
        public string InstrumentationKey { get; }

        /// <summary>
        /// Gets the track id.
        /// </summary>
        public string TrackId { get; }

        /// <summary>
        /// Gets the previous track id.
        /// </summary>
        public string PreviousTrackId { get; }

        /// <summary>
        /// Gets a value indicating whether a new track id was set
        /// </summary>
        public bool HasNewTrackId
        {
            get
            {
                // True when the constructor found a stored id that differs from the computed one,
                // including the first run on a machine.
                return this.TrackId != this.PreviousTrackId;
            }
        }

        public string UserId => this.telemetryRegistryIO.GetUserId();

        public int? UserIdGeneration => this.telemetryRegistryIO.GetUserIdGeneration();

        public string TrialUserId => this.telemetryRegistryIO.GetTrialUserId();

        public int? TrialUserIdChanges => this.telemetryRegistryIO.GetChangeCountTrialUserId();

        public int? HardwareHashCount => this.telemetryRegistryIO.GetHardwareHashes().Length;

        public int? HardwareHashChanges => this.telemetryRegistryIO.GetChangeCountHardwareHashes();

        /// <summary>
        /// Gets the user agent.
        /// </summary>
        public string UserAgent { get; }

        /// <summary>
        /// Gets the program version.
        /// </summary>
        public string ProgramVersion { get; }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public string ProductVersion { get; }

        /// <summary>
        /// Gets the product name
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// Gets the product type.
        /// </summary>
        public virtual TelvonexProductType ProductType { get; }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        public string OperatingSystem { get; }

        /// <summary>
        /// Gets a value indicating whether the message limiter is active.
        /// </summary>
        public bool MessageLimiterActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the maximum messages.
        /// </summary>
        public int MessageLimiterMaxMessages
        {
            get
            {
                return 150;
            }
        }

        /// <summary>
        /// Gets the message limiter overtime.
        /// </summary>
        public TimeSpan MessageLimiterOvertimeSpan
        {
            get
            {
                // Together with the maximum above, this allows at most 150 messages per one-minute
                // window.
                return TimeSpan.FromMinutes(1);
            }
        }

        /// <summary>
        /// Gets additional custom properties that should be added to each telemetry
        /// </summary>
        public IDictionary<string, string> CustomProperties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the custom extended telemetry processors
        /// </summary>
        /// <returns>The custom extended telemetry processors</returns>
        public IExtendedTelemetryProcessor[] GetCustomExtendedTelemetryProcessor()
        {
            // A new file logger is created on every call, each holding a reference to this
            // context.
            return new IExtendedTelemetryProcessor[]
            {
                new TelemetryFileLogger(this)
            };
        }

        /// <summary>
        /// The file version of the entry assembly is reported; it can differ from the assembly
        /// version, which often stays fixed between builds.
        /// </summary>
        private static string GetProgramVersion()
        {
            // Use file version here instead of assembly version
            return FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly() ?? typeof(TelemetryContext).Assembly).Location).FileVersion;
        }

        /// <summary>
        /// Order matters: a debug build always gets the dev key, even when its product version
        /// would count as production; only non-debug builds choose between the production and test
        /// keys.
        /// </summary>
        private static string GetInstrumentationKey(string productVersion)
        {
            if (Build.IsDebug)
            {
                Log.Info("Using Dev telemetry key");
                return AcsInsightsDevInstrumentationKey;
            }

            if (IsProduction(productVersion))
            {
                Log.Info("Using Production telemetry key");
                return AcsInsightsProdInstrumentationKey;
            }

            Log.Info("Using test telemetry key");
            return AcsInsightsTestInstrumentationKey;
        }

        /// <summary>
        /// A product version counts as production only when it parses as a System.Version with a
        /// non-zero major part, e.g. "2.1.0" is production while "0.9.3" is not; text that fails to
        /// parse, such as "2.1 beta", falls through to false and so selects the test key.
        /// </summary>
        private static bool IsProduction(string productVersion)
        {
            if (Version.TryParse(productVersion, out Version version))
            {
                return version.Major != 0;
            }

            return false;
        }
    }
}
