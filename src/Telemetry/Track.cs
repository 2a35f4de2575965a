/*
 * Static entry point the rest of the program calls to report telemetry. Init builds one configured
 * client and the processor chain, but publishes it in tc only when the configuration enables
 * reporting. The tracking methods reach the service only through tc with a null check, so while
 * reporting is disabled they do nothing beyond local logging. Enable and Disable swap tc between
 * the built client and null and persist the choice through the context. Init must run first,
 * because the other methods use context and initializedClient without checks.
 */
namespace CA.Core.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using CA.Core.Telemetry.Private;
    using CA.Core.Text;

    using Microsoft.ApplicationInsights;
    using Microsoft.ApplicationInsights.Channel;
    using Microsoft.ApplicationInsights.DataContracts;
    using Microsoft.ApplicationInsights.Extensibility;
    using Microsoft.ApplicationInsights.Extensibility.Implementation;

    using Telvonex.Core.Logging;

    public static class Track
    {
        /// <summary>
        /// Rate limit for all items: 100 per minute, handed to TelemetryLimiter.
        /// </summary>
        private static readonly int TelemetryMessageLimit = 100;
        private static readonly TimeSpan TelemetryMessageTimespan = TimeSpan.FromMinutes(1); // 1 min

        /// <summary>
        /// Limit for fatal exceptions: 5 per hour, counted in the registry by
        /// TelemetryFatalExceptionLimiter.
        /// </summary>
        private static readonly int TelemetryExceptionLimit = 5;
        private static readonly TimeSpan TelemetryExceptionTimespan = TimeSpan.FromHours(1); // 1 hour

        private static readonly string MessageKey = "Message";

        /// <summary>
        /// tc is the client actually used for sending and is null while reporting is disabled;
        /// initializedClient keeps the built client so Enable can restore it.
        /// </summary>
        private static TelemetryClient tc = null;
        private static TelemetryClient initializedClient = null;

        private static ITrackContext context;

        private static bool isStarted = false;

        public static void Init(ITrackContext trackContext)
        {
            Log.Info("Initialize telemetry reporting");

            // The factories in EnableLimitAndLogging read context when the chain is built, so it
            // has to be assigned before that call.
            context = trackContext;

            initializedClient = new TelemetryClient();
            initializedClient.InstrumentationKey = context.InstrumentationKey;
            // Each Init gets a new session id, while user, role instance and node name all carry
            // the persistent track id.
            initializedClient.Context.Session.Id = Guid.NewGuid().ToString();
            initializedClient.Context.User.Id = context.TrackId;
            initializedClient.Context.Cloud.RoleInstance = context.TrackId;
            initializedClient.Context.GetInternalContext().NodeName = context.TrackId;
            initializedClient.Context.User.UserAgent = context.UserAgent;
            initializedClient.Context.Device.OperatingSystem = context.OperatingSystem;
            initializedClient.Context.Component.Version = context.ProductVersion; // Version of Application
            initializedClient.Context.Properties["ProductName"] = context.ProductSubName;
            initializedClient.Context.Properties["ProgramVersion"] = context.ProgramVersion; // If the Application has service component

            // The chain is built even when reporting is disabled, so it is ready if Enable is
            // called later.
            EnableLimitAndLogging();

            if (context.IsEnabledByConfig)
            {
                Log.Info("Enable telemetry reporting");
                tc = initializedClient;
            }
            else
            {
                Log.Info("Telemetry reporting is disabled in registry");
            }
        }

        public static void SetContextProperty(string name, string value)
        {
            initializedClient.Context.Properties[name] = value;
        }

        public static bool IsEnabled()
        {
            return tc != null;
        }

        public static void Enable()
        {
            Log.Info("Enable telemetry reporting");
            context.SetIsEnabledByConfig(true);
            tc = initializedClient;
            // tc is set before the event so the enable event itself is sent.
            Event("Telemetry-Enabled");
        }

        public static void Disable()
        {
            // The event is sent while tc is still set. The flush runs on a worker thread against
            // the retained client, so sending the queued items does not block the caller.
            Event("Telemetry-Disabled");
            context.SetIsEnabledByConfig(false);
            Task.Run(() => initializedClient.Flush());
            tc = null;

            Log.Info("Disabled telemetry reporting");
        }

        public static void ProgramStart()
        {
            // isStarted keeps repeated calls from sending more than one start event until
            // ProgramStop clears it.
            if (!isStarted)
            {
                isStarted = true;
                Event("Program-Start");
                Log.Info("Start telemetry reporting");
                tc?.Flush();
            }
        }

        public static void ProgramStop()
        {
            if (isStarted)
            {
                isStarted = false;
                Event("Program-Stop");
                Log.Info("Stop telemetry reporting");
            }

            // Flushes even when no start was recorded, so queued items are pushed at shutdown.
            tc?.Flush();
        }

        public static void Event(string name)
        {
            Log.Info("Event: " + name);
            tc?.TrackEvent(name);
        }

        public static void Event(string name, string message)
        {
            Log.Info("Event: " + name + " : " + message);
            tc?.TrackEvent(name, new Dictionary<string, string> { { MessageKey, message } });
        }

        public static void Dependency(string name, string target, TimeSpan duration, bool isSuccess)
        {
            // An absolute URI target is reduced to its host, so its path and query are not sent;
            // any other target is sent as given.
            if (Uri.TryCreate(target, UriKind.Absolute, out Uri uriTarget))
            {
                target = uriTarget.Host;
            }

            tc?.TrackDependency(target, name, DateTimeOffset.Now - duration, duration, isSuccess);
        }

        public static void TraceWarn(string message)
        {
            tc?.TrackTrace(message, SeverityLevel.Warning);
        }

        public static void TraceError(string message)
        {
            tc?.TrackTrace(message, SeverityLevel.Error);
        }

        public static void Request(string name, TimeSpan duration)
        {
            // Reported as successful with an empty response code, starting at the current time.
            tc?.TrackRequest(new Microsoft.ApplicationInsights.DataContracts.RequestTelemetry(name, DateTime.Now, duration, string.Empty, true));
        }

        public static void Command(string name)
        {
            Event(Txt.I($"Command-{name}"));
        }

        public static void Window(string name)
        {
            tc?.TrackPageView(name);
        }

        public static void Exception(Exception e, string message)
        {
            // IsFatal is set to FatalFalse here and to FatalTrue in FatalException; that property
            // alone decides whether the fatal-exception limiter counts the item. Both methods
            // flush at once.
            tc?.TrackException(e, new Dictionary<string, string> { { MessageKey, message }, { TelemetryFatalExceptionLimiter.IsFatal, TelemetryFatalExceptionLimiter.FatalFalse } });
            tc?.Flush();
        }

        public static void FatalException(Exception e, string message)
        {
            tc?.TrackException(e, new Dictionary<string, string> { { MessageKey, message }, { TelemetryFatalExceptionLimiter.IsFatal, TelemetryFatalExceptionLimiter.FatalTrue } });
            tc?.Flush();
        }

        private static void EnableLimitAndLogging()
        {
            // Processors run in the order they are added: rate limit, then fatal-exception limit,
            // then debug logging, so only items that pass both limits are logged.
            TelemetryProcessorChainBuilder builder = TelemetryConfiguration.Active.TelemetryProcessorChainBuilder;

            builder.Use((next) => new TelemetryLimiter(next, TelemetryMessageLimit, TelemetryMessageTimespan));
            builder.Use((next) => new TelemetryFatalExceptionLimiter(next, context.FatalRegPath(), TelemetryExceptionLimit, TelemetryExceptionTimespan));
            builder.Use((next) => new TelemetryTracer(next, context));

            builder.Build();
        }
    }
}
