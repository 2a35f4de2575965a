/*
 * Holds the outcome of running one command for a component as an immutable value. It records which
 * command ran and in what context, how long it took, and how it ended: exit code, cancellation,
 * timeout or a caught exception. It also keeps the standard error text and the environment
 * variables. All properties are get-only and are set once by the constructor.
 */
using System;
using System.Collections.Generic;

namespace CA.Core.Components.Private
{
    internal class ComponentCommandExecutionResult
    {
        public ComponentCommandExecutionResult(
            CommandType commandType,
            ComponentContext componentContext,
            int? exitCode,
            long elapsedMilliseconds,
            bool cancelled,
            bool timedOut,
            string standardError,
            Exception caughtException,
            IDictionary<string, string> environmentVariables)
        {
            CommandType = commandType;
            ComponentContext = componentContext;
            ExitCode = exitCode;
            ElapsedMilliseconds = elapsedMilliseconds;
            Cancelled = cancelled;
            TimedOut = timedOut;
            StandardError = standardError;
            CaughtException = caughtException;
            EnvironmentVariables = environmentVariables;
        }

        public CommandType CommandType { get; }
        public ComponentContext ComponentContext { get; }
        /// <summary>
        /// Nullable, so a result can record a run that produced no exit code.
        /// </summary>
        public int? ExitCode { get; }
        public long ElapsedMilliseconds { get; }
        public bool Cancelled { get; }
        public bool TimedOut { get; }
        public string StandardError { get; }
        public Exception CaughtException { get; }
        public IDictionary<string, string> EnvironmentVariables { get; }
    }
}
