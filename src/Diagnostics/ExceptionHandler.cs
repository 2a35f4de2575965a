/*
 * Installs process-wide listeners for four kinds of exception: unhandled AppDomain exceptions,
 * unobserved task exceptions, faulted CrashOnFaulted tasks, and fatal exceptions spotted in
 * exception filters. All but the last are logged through DumpExceptionToLog, which flattens
 * AggregateException and logs each leaf with its inner chain. An optional custom handler, stored
 * by ActivateExceptionListeners, replaces the default handling for unhandled exceptions and
 * faulted tasks. It receives telemetry properties and a callback that runs the standard dump at a
 * chosen severity. Without a custom handler, a faulted task ends the process with code -1 unless a
 * debugger is attached.
 */
using System.Diagnostics;
using System.Linq;
using Telvonex.Core.Threading.CrashOnFaulted;
using CA.Core.FeatureToggling;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.DependencyInjection;

public static class ExceptionHandler
{
    private const string UnobservedTaskExceptionSource = "TaskScheduler.UnobservedTaskException";

    /// <summary>
    /// Set only by ActivateExceptionListeners. When it is non-null, UnhandledException and
    /// OnTaskFaulted pass the exception to it instead of logging and terminating themselves. Its
    /// third argument lets it run the standard dump as Fatal or Error.
    /// </summary>
    public static Action<Exception, TelemetryProperties, DumpExceptionToLog> CustomUnhandledExceptionHandler { get; private set; }

    /// <summary>
    /// Each call adds another subscription to every event, so calling this twice makes every
    /// exception get handled twice; the custom handler is simply replaced, and passing null
    /// restores default handling.
    /// </summary>
    public static void ActivateExceptionListeners(Action<Exception, TelemetryProperties, DumpExceptionToLog> customUnhandledExceptionHandler = null)
    {
        CustomUnhandledExceptionHandler = customUnhandledExceptionHandler;

        AppDomain.CurrentDomain.UnhandledException += UnhandledException;

        LogUnobservedTaskExceptions();
        ActivateCrashOnTaskFaulted();
        ActivateFatalExceptionListener();
    }

    public static void LogUnobservedTaskExceptions()
    {
        TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
    }

    public static void ActivateCrashOnTaskFaulted()
    {
        CrashOnFaultedTaskExtensions.TaskFaulted += OnTaskFaulted;
    }

    public static void ActivateFatalExceptionListener()
    {
        global::System.ExceptionExtensions.FatalExceptionDetected += FatalExceptionDetected;
    }

    /// <summary>
    /// Logs only the chain below the given exception, not the exception itself: for A wrapping B
    /// wrapping C it writes B, then C. Null input logs nothing.
    /// </summary>
    public static void LogInnerExceptions(Exception exception, bool logAsFatal = true)
    {
        if (exception == null)
        {
            return;
        }

        exception = exception.InnerException;
        while (exception != null)
        {
            if (logAsFatal)
            {
                Log.Fatal("Inner exception was: {0}", exception);
            }
            else
            {
                Log.Error("Inner exception was: {0}", exception);
            }

            exception = exception.InnerException;
        }
    }

    /// <summary>
    /// Used on the exit path as a best-effort step: a failure while resolving or stopping either
    /// service is logged and swallowed, so termination continues, and null resolutions are skipped.
    /// </summary>
    public static void StopResourceMonitorAndPeriodicTelemetry()
    {
        try
        {
            IResourceMonitor resMon = ServiceResolver.Resolve<IResourceMonitor>();
            resMon?.Stop();
            ITelemetryService telemetryService = ServiceResolver.Resolve<ITelemetryService>();
            telemetryService?.Stop();
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to stop telemetry services: {ex}");
        }
    }

    public static void DumpExceptionToLog(string source, Exception exception, bool logAsFatal, string additionalInfo = null)
    {
        // With extra text the line reads, for example, "Task.CrashOnFaulted, Failed on faulted
        // task ..., exception:"; with null the source is followed directly by ", exception:".
        additionalInfo = additionalInfo != null ? ", " + additionalInfo : string.Empty;

        // Flatten unwraps nested aggregates, so an aggregate holding another aggregate with two
        // faults yields those two leaves; anything else, including null, becomes a one-element
        // sequence.
        IEnumerable<Exception> flattenExceptions = exception is AggregateException aggregateException
            ? aggregateException.Flatten().InnerExceptions.AsEnumerable()
            : new[] { exception };

        foreach (Exception flattenException in flattenExceptions)
        {
            if (logAsFatal)
            {
                Telvonex.Core.Logging.Log.Fatal($"{source}{additionalInfo}, exception: {Environment.NewLine}{flattenException}");
            }
            else
            {
                Telvonex.Core.Logging.Log.Error($"{source}{additionalInfo}, exception: {Environment.NewLine}{flattenException}");
            }

            LogInnerExceptions(flattenException, logAsFatal);
        }
    }
    private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject can be an object that is not an Exception; exception is then null, and
        // only the source and IsTerminating text get logged.
        var exception = e.ExceptionObject as Exception;
        TelemetryProperties telemetryProperties = CreateUnhandledExceptionTelemetryData();

        if (CustomUnhandledExceptionHandler != null)
        {
            CustomUnhandledExceptionHandler(exception, telemetryProperties, logAsFatal => DumpExceptionToLog("AppDomain.CurrentDomain.UnhandledException", exception, logAsFatal, $"IsTerminating: {e.IsTerminating}"));
        }
        else
        {
            Telvonex.Core.Logging.Log.Debug("Caught an unhandled exception");

            DumpExceptionToLog("AppDomain.CurrentDomain.UnhandledException", exception, true, $"IsTerminating: {e.IsTerminating}");
        }
    }

    private static TelemetryProperties CreateUnhandledExceptionTelemetryData()
    {
        return new TelemetryProperties { { TelemetryProperty.UnhandledExceptionSource, "AppDomain.CurrentDomain.UnhandledException" } };
    }

    private static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        // Logged as Error rather than Fatal. SetObserved then marks the exception as handled so
        // that the runtime does not escalate it.
        DumpExceptionToLog(UnobservedTaskExceptionSource, e.Exception, false);
        e.SetObserved();
    }

    private static void OnTaskFaulted(object sender, TaskFaultedEventArgs e)
    {
        TelemetryProperties telemetryProperties = CreateCrashOnFaultedTelemetryData(e);
        string additionalInfo = CreateAdditionalInfo(e);
        Exception exception = e.FaultedTask.Exception; // This exception is always an AggregateException

        if (CustomUnhandledExceptionHandler != null)
        {
            // On this path the custom handler takes over entirely: no debugger break, telemetry
            // stop or process exit happens here.
            CustomUnhandledExceptionHandler(exception, telemetryProperties, logAsFatal => DumpExceptionToLog("Task.CrashOnFaulted", exception, logAsFatal, additionalInfo));
        }
        else
        {
            DumpExceptionToLog("Task.CrashOnFaulted", exception, true, additionalInfo);

            // If a debugger is attached this method is probably called because a exception was detected,
            // and we want to break where exception was thrown instead of where we are, so we break here instead
            if (Debugger.IsAttached)
            {

                Debugger.Break();
                return;
            }

            // Teardown order: log, stop periodic services, report the fatal exception to
            // telemetry, wait, then exit with code -1.
            Telvonex.Core.Logging.Log.Fatal("Terminating process because of fatal exception");

            StopResourceMonitorAndPeriodicTelemetry();
            if (exception != null)
            {
                Telemetering.Telemetry.FatalException(TelemetryCategory.UnhandledException, exception, telemetryProperties,
                    false);
            }

            // Sleep a little bit to make sure the logging have time to upload the log files
            System.Threading.Thread.Sleep(5000);

            Environment.Exit(-1);
        }
    }

    /// <summary>
    /// Builds the readable context added to the log line. InvokedAt is written with the round-trip
    /// "O" format without conversion, whereas the telemetry copy is converted to UTC first.
    /// </summary>
    private static string CreateAdditionalInfo(TaskFaultedEventArgs e)
    {
        TaskInvokerInformation invokerInformation = e.TaskInvokerInformation;
        return $"Failed on faulted task started from thread id {invokerInformation.InvokingThreadId} " +
               $"at {invokerInformation.InvokedAt.ToString("O", CultureInfo.InvariantCulture)} " +
               $"from invoker context '{invokerInformation.ContextDescription}' " +
               $"from log context '{invokerInformation.LogContext}' " +
               $"by caller member {invokerInformation.CallerMemberName} " +
               $"from source file {invokerInformation.SourceFilePath}:{invokerInformation.SourceLineNumber}";
    }

    private static TelemetryProperties CreateCrashOnFaultedTelemetryData(TaskFaultedEventArgs e)
    {
        var telemetryProperties = new TelemetryProperties { { TelemetryProperty.UnhandledExceptionSource, "Task.CrashOnFaulted" },
            { TelemetryProperty.InvokerContextDescription, e.TaskInvokerInformation.ContextDescription},
            { TelemetryProperty.InvokerCallerMemberName, e.TaskInvokerInformation.CallerMemberName },
            { TelemetryProperty.InvokerSourceFilePath, e.TaskInvokerInformation.SourceFilePath } };

        telemetryProperties.Add(TelemetryProperty.InvokerLineNumber, e.TaskInvokerInformation.SourceLineNumber.ToString(CultureInfo.InvariantCulture));
        telemetryProperties.Add(TelemetryProperty.InvokerLogContext, e.TaskInvokerInformation.LogContext);
        telemetryProperties.Add(TelemetryProperty.InvokedAt, e.TaskInvokerInformation.InvokedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));

        return telemetryProperties;
    }

    private static void FatalExceptionDetected(object sender, Telvonex.Core.System.Exceptions.FatalExceptionEventArgs e)
    {
        // The captured stack and the exception follow the same flag: either a raw StackTrace with
        // the original exception, or the enhanced trace with the CleanUp form. The stack is taken
        // here, so it shows where this handler runs, not where the exception was thrown.
        var stackTrace = DevelopmentFeatures.UseDefaultStackTraces ? new StackTrace() : EnhancedStackTrace.Current();
        var exception = DevelopmentFeatures.UseDefaultStackTraces ? e.Exception : e.Exception.CleanUp();
        Log.Error("A fatal exception was detected in an exception filter: {0}\r\nCurrent call stack:\r\n{1}", exception, stackTrace);
    }
}
