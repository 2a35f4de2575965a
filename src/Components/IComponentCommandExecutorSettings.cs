using System;
using System.Collections.Generic;

namespace CA.Core.Components;

public interface IComponentCommandExecutorSettings
{
    /// <summary>
    /// The maximum execution time of a command.
    /// </summary>
    /// <remarks>
    /// Keep this value in sync with backup time limit constants
    /// </remarks>
    TimeSpan ExecutionTimeout { get; }

    /// <summary>
    /// The interval between checks to see if the execution of a command needs to be cancelled.
    /// </summary>
    TimeSpan CancellationCheckInterval { get; }

    /// <summary>
    /// The timeout for terminating an execution that was cancelled.
    /// </summary>
    TimeSpan ExecutionTerminationTimeout { get; }

    /// <summary>
    /// Timeout for getting standard error and output from the executed component command.
    /// </summary>
    TimeSpan StandardErrorAndOutputWaitTimeout { get; }

    /// <summary>
    /// Set of environment variables to be passed down to component binaries
    /// </summary>
    IDictionary<string, string> EnvironmentVariables { get; }

    /// <summary>
    /// True if spawned executables should be forcibly terminated when the user terminates ACS
    /// </summary>
    bool ShouldTerminateWhenAcsTerminates { get; }
}
