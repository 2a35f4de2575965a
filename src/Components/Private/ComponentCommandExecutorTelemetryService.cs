/*
 * Turns each command execution result into telemetry. Exceptions other than
 * ComponentCommandException are sent as exception records. Anything else is sent as an
 * AcsComponentCommandExecution event unless the command is GetStatus, in which case nothing is
 * sent. Properties are built only when something is sent, and environment variables are attached
 * only for runs that caught an exception, filtered through an allow list that the constructor
 * builds once by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telvonex.Core.DependencyInjection;
using CA.Core.Telemetering;
using Newtonsoft.Json;

namespace CA.Core.Components.Private;

[SingleInstance]
internal class ComponentCommandExecutorTelemetryService : IComponentCommandExecutorTelemetryService
{
    /// <summary>
    /// Only variable names in this set have their values sent with a failed run.
    /// </summary>
    private readonly HashSet<string> environmentVariableTelemetryAllowList;

    public ComponentCommandExecutorTelemetryService()
    {
        environmentVariableTelemetryAllowList = CreateEnvironmentVariableTelemetryAllowList();
    }

    public void SendToTelemetry(ComponentCommandExecutionResult executionResult)
    {
        // A local function, so properties are built only on the branches that send something.
        TelemetryProperties BuildProperties() => CreateTelemetryProperties(
            executionResult.CommandType,
            executionResult.ComponentContext,
            executionResult.ExitCode,
            executionResult.ElapsedMilliseconds,
            executionResult.Cancelled,
            executionResult.TimedOut,
            executionResult.StandardError,
            executionResult.CaughtException is not null,
            executionResult.EnvironmentVariables);

        if (ShouldSendExceptionToTelemetry(executionResult.CaughtException))
        {
            Telemetering.Telemetry.Exception(
                TelemetryCategory.AcsComponent,
                executionResult.CaughtException,
                BuildProperties());
        }
        else
        {
            // GetStatus runs without an unexpected exception send nothing, whether they succeeded
            // or ended in a ComponentCommandException.
            if (IsLowFrequentCommand(executionResult.CommandType))
            {
                Telemetering.Telemetry.Event(
                    TelemetryCategory.AcsComponent,
                    "AcsComponentCommandExecution",
                    BuildProperties());
            }
        }
    }

    private static bool ShouldSendExceptionToTelemetry(Exception caughtException)
    {
        return caughtException is not null and not ComponentCommandException;
    }

    /// <summary>
    /// failed is true for any caught exception, so a ComponentCommandException run that is sent as
    /// an event also carries the filtered environment.
    /// </summary>
    private TelemetryProperties CreateTelemetryProperties(
        CommandType commandType,
        ComponentContext componentContext,
        int? exitCode,
        long elapsedTimeInMs,
        bool cancelled,
        bool timedOut,
        string standardError,
        bool failed,
        IDictionary<string, string> environmentVariables)
    {
        // Standard error keeps only its last MaxStringSizeLimit characters; a 10000-character
        // string is cut from index 1808, and null stays null.
        var telemetryProperties = new TelemetryProperties
        {
            { TelemetryProperty.ComponentId, componentContext.ComponentId },
            { TelemetryProperty.ComponentName, componentContext.ComponentName },
            { TelemetryProperty.ComponentVersion, componentContext.ComponentVersion.ToString() },
            { TelemetryProperty.ComponentCommand, commandType.ToString() },
            {
                TelemetryProperty.ExitCode,
                exitCode.HasValue ? exitCode.Value.ToString(CultureInfo.InvariantCulture) : "unknown"
            },
            { TelemetryProperty.ExecutionTimeInMs, elapsedTimeInMs.ToString(CultureInfo.InvariantCulture) },
            { TelemetryProperty.Cancelled, cancelled.ToString() },
            { TelemetryProperty.TimedOut, timedOut.ToString() },
            {
                TelemetryProperty.StandardError,
                standardError?[Math.Max(0, standardError.Length - MaxStringSizeLimit)..]
            }
        };

        if (failed)
        {
            telemetryProperties.Add(TelemetryProperty.EnvironmentVariables,
                JsonConvert.SerializeObject(FilterEnvironmentVariables(environmentVariables), Formatting.None));
        }

        return telemetryProperties;
    }

    private static bool IsLowFrequentCommand(CommandType commandType)
    {
        return !(commandType == CommandType.GetStatus);
    }

    /// <summary>
    /// GetFields returns public fields. Each field carrying the attribute is read with a null
    /// target, so it must be static or const, and its string value, the variable name, is added.
    /// </summary>
    private static HashSet<string> CreateEnvironmentVariableTelemetryAllowList()
    {
        var environmentVariableTelemetryAllowList = new HashSet<string>();

        FieldInfo[] fields = typeof(ComponentEnvironmentVariables).GetFields();

        foreach (FieldInfo field in fields)
        {
            var includeInTelemetry = field.GetCustomAttribute<IncludeInTelemetryAttribute>();

            if (includeInTelemetry != null)
            {
                environmentVariableTelemetryAllowList.Add((string)field.GetValue(null));
            }
        }

        return environmentVariableTelemetryAllowList;
    }

    /// <summary>
    /// Keeps only allow-listed keys, matched by the default case-sensitive string comparison of the
    /// HashSet.
    /// </summary>
    private IDictionary<string, string> FilterEnvironmentVariables(IDictionary<string, string> environmentVariables)
    {
        return environmentVariables.Where(kv => environmentVariableTelemetryAllowList.Contains(kv.Key))
            .ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    /// <summary>
    /// The maximum number of standard error characters per telemetry record.
    /// </summary>
    private static readonly int MaxStringSizeLimit = (int)Math.Pow(2, 13); // 8192
}
