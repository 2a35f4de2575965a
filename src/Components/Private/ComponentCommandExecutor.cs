/*
 * Runs a component command as a hidden cmd /C child process, one execution at a time, and reports
 * the run to telemetry. ExecuteCommandAsync takes the semaphore. The internal method then builds
 * the start info with merged environment variables, starts the process, and polls until the
 * process exits, is cancelled or times out. On cancellation or timeout it kills the whole process
 * tree. Event handlers collect redirected output and error lines into instance fields that each
 * run replaces, and signal wait handles at end of stream. A nonzero exit code or any termination
 * becomes a ComponentCommandException, and once the try block is entered, the finally block sends
 * an execution result to telemetry on success and failure alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using CA.Core.Processes;
using CA.Core.Telemetering;
using Newtonsoft.Json;

namespace CA.Core.Components.Private;

internal class ComponentCommandExecutor : IComponentCommandExecutor
{
    private readonly IProcessService processService;
    private readonly IComponentCommandExecutorSettings defaultSettings;
    private readonly IComponentEnvironmentVariableService componentEnvironmentVariableService;
    private readonly IComponentCommandExecutorTelemetryService commandExecutorTelemetryService;
    /// <summary>
    /// A count of one serializes executions. This matters because the wait handles and builders
    /// below are instance fields that each run replaces and that the output handlers read, so
    /// overlapping runs would mix their output.
    /// </summary>
    private readonly SemaphoreSlim executeCommandSemaphore = new SemaphoreSlim(1);

    /// <summary>
    /// Recreated at the start of each run; each handle is signalled when its stream reports end of
    /// data as a null line.
    /// </summary>
    private AutoResetEvent standardErrorWaitHandle;
    private AutoResetEvent standardOutputWaitHandle;
    /// <summary>
    /// Collect the redirected lines of the current run; error text feeds the exception message and
    /// telemetry, while output is only logged.
    /// </summary>
    private StringBuilder standardErrorBuilder;
    private StringBuilder standardOutputBuilder;

    public ComponentCommandExecutor(
        IProcessService processService,
        IComponentCommandExecutorDefaultSettings componentCommandExecutorDefaultSettings,
        IComponentEnvironmentVariableService componentEnvironmentVariableService,
        IComponentCommandExecutorTelemetryService commandExecutorTelemetryService)
    {
        this.processService = processService;
        this.componentEnvironmentVariableService = componentEnvironmentVariableService;
        this.commandExecutorTelemetryService = commandExecutorTelemetryService;
        defaultSettings = componentCommandExecutorDefaultSettings;
    }

    /// <summary>
    /// Uses the settings injected at construction; the other overload lets a caller pass timeouts,
    /// environment variables and termination behaviour per call.
    /// </summary>
    public Task ExecuteCommandAsync(
        ComponentCommand command,
        ComponentContext componentContext,
        CancellationToken ct)
    {
        return ExecuteCommandAsync(command, componentContext, defaultSettings, ct);
    }

    public async Task ExecuteCommandAsync(
        ComponentCommand command,
        ComponentContext componentContext,
        IComponentCommandExecutorSettings settings,
        CancellationToken ct)
    {
        // Awaited outside the try, so a cancelled wait, which throws before acquiring, never
        // releases a slot it did not take.
        await executeCommandSemaphore.WaitAsync(ct);

        try
        {
            await ExecuteCommandInternalAsync(command, componentContext, settings, ct);
        }
        finally
        {
            executeCommandSemaphore.Release();
        }
    }

    private async Task ExecuteCommandInternalAsync(
        ComponentCommand command,
        ComponentContext componentContext,
        IComponentCommandExecutorSettings settings,
        CancellationToken ct)
    {
        int? exitCode;
        // Built before the try block, so an exception here skips the telemetry sent from the
        // finally block.
        var processStartInfo = CreateProcessStartInfo(command, componentContext, settings);

        standardErrorBuilder = new StringBuilder();
        standardOutputBuilder = new StringBuilder();

        // Stays null if creation fails, so the finally block knows whether there is anything to
        // unsubscribe and dispose.
        IProcessWrapper process = null;

        var cancelled = false;
        var timedOut = false;

        // Started only once the process is running; if startup fails, telemetry reports zero
        // elapsed milliseconds.
        var timer = new Stopwatch();

        Exception caughtException = null;
        // Stays null when the process never reaches exit, and telemetry then reports the exit code
        // as unknown.
        exitCode = null;
        string standardError = null;

        try
        {
            // Created before the handlers are attached and the process starts, so the handlers
            // never see a stale handle from a previous run.
            standardErrorWaitHandle = new AutoResetEvent(false);
            standardOutputWaitHandle = new AutoResetEvent(false);

            process = new ProcessWrapper
            {
                StartInfo = processStartInfo,
                EnableRaisingEvents = true
            };

            // Attached before reading begins below, so no line of either stream is missed.
            process.ErrorDataReceived += ErrorDataReceivedEventHandler;
            process.OutputDataReceived += OutputDataReceivedEventHandler;

            // Start failures surface as FaultedComponentInstallationException from StartProcess
            // and are recorded by the catch block below.
            StartProcess(command, process, settings.ShouldTerminateWhenAcsTerminates);
            var processId = process.Id;

            Log.Info(
                $"Started executing process with id {processId} for " +
                $"component: {componentContext.ComponentName} and command {command.CommandType}");

            // Reading both streams asynchronously keeps the child from blocking on a full pipe
            // while this method polls.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            var terminated = false;

            // Wait for process to terminate
            timer.Start();

            // Polls instead of awaiting exit, so cancellation and timeout are checked between
            // waits. Example: with a 500 ms check interval and a 10 s timeout, about twenty waits
            // pass before the timeout is seen, and detection can lag the limit by up to one
            // interval.
            while (!process.HasExited)
            {
                cancelled = ct.IsCancellationRequested;
                timedOut = timer.Elapsed >= settings.ExecutionTimeout;

                if (cancelled || timedOut)
                {
                    Log.Info(
                        $"Terminating component command with process id {processId} execution for {command}. " +
                        $"Cancellation requested: {ct.IsCancellationRequested}. " +
                        $"Timed out: {timedOut}. Elapsed time: {timer.Elapsed}");

                    // Wait a maximum of execution termination timeout after stopping
                    await TerminateProcessAsync(settings.ExecutionTerminationTimeout, process, processId);

                    // Marks the run as terminated, so it still throws even if the killed process
                    // reports exit code 0.
                    terminated = true;
                    break;
                }

                Log.Debug(
                    $"Wait for cancellation of process id {processId} with " +
                    $"{settings.CancellationCheckInterval.TotalMilliseconds} ms cancellation check interval " +
                    $"or reaching max execution timeout of {settings.ExecutionTimeout.TotalMilliseconds} ms. " +
                    $"Current execution time is {timer.Elapsed.TotalMilliseconds} ms.");
                            
                await WaitForCancellationOrProcessExitAsync(settings.CancellationCheckInterval, process, processId);
            }

            timer.Stop();

            // If process exited with some other exit code while output or error is still collecting,
            // wait a bit more to collect complete ouput and error logs before throwing exceptions
            var waitHandlesSignaled = WaitHandle.WaitAll(
                [standardErrorWaitHandle, standardOutputWaitHandle], settings.StandardErrorAndOutputWaitTimeout);

            // WaitAll above returns false if either stream has not reported its end within the
            // timeout. That result is only logged and does not stop the exit code being read.
            exitCode = process.ExitCode;

            Log.Debug(() => $"Process with id {processId} has exited. " +
                                $"Component: {componentContext.ComponentId}; " +
                                $"Command type: {command.CommandType}; " +
                                $"Exit code: '{exitCode}'; " +
                                $"Terminated: '{terminated}'; " +
                                $"Wait handles signaled: {waitHandlesSignaled}; " +
                                $"Standard output: {standardOutputBuilder.ToString().Trim()}; " +
                                $"Standard error: {standardErrorBuilder.ToString().Trim()}");

            // Success needs both a zero exit code and no termination; for example, exit code 0
            // after a timeout kill still throws.
            if (exitCode == 0 && !terminated)
            {
                return;
            }

            // Stored in the outer variable so the finally block can pass it to telemetry.
            standardError = standardErrorBuilder.ToString().Trim();
            var exceptionMessage = CreateExceptionMessage(command, processId, exitCode.Value, terminated, standardError);

            // Carries the cancelled and timed-out flags, so callers can tell a kill apart from a
            // failing command.
            throw new ComponentCommandException(exitCode.Value, exceptionMessage, standardError, cancelled, timedOut);
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            // Records each exception that passes IsNotFatal, including the
            // ComponentCommandException just thrown, for telemetry, then rethrows it unchanged;
            // other exceptions leave caughtException null.
            caughtException = e;

            throw;
        }
        finally
        {
            if (process != null)
            {
                // Detached before the process and handles are disposed. An event already in flight
                // can still reach a disposed handle, which HandleReceivedData tolerates.
                process.ErrorDataReceived -= ErrorDataReceivedEventHandler;
                process.OutputDataReceived -= OutputDataReceivedEventHandler;
                process.Dispose();
            }

            // Fields the run did not reach stay null, such as exitCode when the start failed or
            // standardError on success.
            var executionResult = new ComponentCommandExecutionResult(
                command.CommandType,
                componentContext,
                exitCode,
                timer.ElapsedMilliseconds,
                cancelled,
                timedOut,
                standardError,
                caughtException,
                processStartInfo.Environment);

            // Passes the full start-info environment; the telemetry service filters it against its
            // allow list before sending.
            commandExecutorTelemetryService.SendToTelemetry(executionResult);

            // Disposed after telemetry; the fields keep pointing at these disposed handles until
            // the next run replaces them.
            standardOutputWaitHandle?.Dispose();
            standardErrorWaitHandle?.Dispose();
        }
    }

    /// <summary>
    /// Waits at most one check interval for exit and logs how the wait ended; the loop rechecks
    /// HasExited either way.
    /// </summary>
    private static async Task WaitForCancellationOrProcessExitAsync(TimeSpan cancellationCheckInterval, IProcessWrapper process, int processId)
    {
        Log.Debug(await WaitForExitAsync(process, cancellationCheckInterval)
            ? $"Process with id {processId} terminated during wait for cancellation timeout ({cancellationCheckInterval})."
            : $"Process with id {processId} did not terminate during wait for cancellation timeout ({cancellationCheckInterval}).");
    }

    /// <summary>
    /// Kills the process tree, then waits up to the termination timeout. A process that still has
    /// not exited is only logged, and the caller carries on regardless.
    /// </summary>
    private static async Task TerminateProcessAsync(TimeSpan executionTerminationTimeout, IProcessWrapper process, int processId)
    {
        KillProcessTree(processId);

        Log.Debug($"Wait for termination {executionTerminationTimeout.TotalMilliseconds} ms");

        if (await WaitForExitAsync(process, executionTerminationTimeout))
        {
            Log.Debug($"Process with id {processId} did terminate during execution termination timeout.");

            return;
        }

        Log.Info($"Process with id {processId} did not terminate during execution termination timeout.");
    }

    /// <summary>
    /// Wraps the command in cmd /C and quotes the executable when it contains a space. Example:
    /// C:\My Tools\run.bat with arguments -v gives /C "C:\My Tools\run.bat" -v, while run.bat gives
    /// /C run.bat -v. UseShellExecute must stay false for the stream redirection to work.
    /// </summary>
    private ProcessStartInfo CreateProcessStartInfo(
        ComponentCommand command,
        ComponentContext componentContext,
        IComponentCommandExecutorSettings settings)
    {
        var commandExecutable = command.Executable;
        var commandWorkingDirectory = command.WorkingDirectory;
        var commandArguments = command.Arguments;

        // A null map from settings is treated as empty.
        var customEnvironmentVariables = settings.EnvironmentVariables ?? new Dictionary<string, string>();
        var componentEnvironment = componentEnvironmentVariableService.CreateComponentEnvironment(componentContext);

        var processStartInfo = new ProcessStartInfo
        {
            FileName = "cmd",
            WorkingDirectory = commandWorkingDirectory,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            ErrorDialog = false,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            Arguments = commandExecutable.Contains(' ', StringComparison.Ordinal)
                ? "/C \"" + commandExecutable + "\" " + commandArguments
                : "/C " + commandExecutable + " " + commandArguments
        };

        // Custom variables go in first, so component variables added next replace any that share a
        // key, with a warning.
        if (customEnvironmentVariables.Any())
        {
            AddEnvironmentVariables(customEnvironmentVariables, processStartInfo);
        }
    
        AddEnvironmentVariables(componentEnvironment, processStartInfo);

        // A key present in both maps appears twice in this log line, once for each source.
        var environmentStrings = customEnvironmentVariables
            .Concat(componentEnvironment)
            .Select(kvp => $"[{kvp.Key}:{kvp.Value}]");

        Log.Info(
            $"Preparing execution of {componentContext.ComponentName} {command} with environment variables" +
            $"{Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", environmentStrings)}");

        return processStartInfo;
    }

    /// <summary>
    /// ProcessStartInfo.Environment starts as a copy of the current process environment, so
    /// inherited variables can also be replaced here. Each replacement is logged as a warning
    /// before the remove and add.
    /// </summary>
    private static void AddEnvironmentVariables(
        IDictionary<string, string> environmentVariables,
        ProcessStartInfo processStartInfo)
    {
        foreach (var kvp in environmentVariables)
        {
            if (processStartInfo.Environment.ContainsKey(kvp.Key))
            {
                Log.Warn(
                    $"Environment already contains environment variable which will be overwritten. Old value: {kvp}.");

                processStartInfo.Environment.Remove(kvp.Key);
            }

            processStartInfo.Environment.Add(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Called for each redirected error line, and once with null at end of stream.
    /// </summary>
    private void ErrorDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
    {
        HandleReceivedData(e.Data, standardErrorWaitHandle, standardErrorBuilder, "error");
    }

    private void OutputDataReceivedEventHandler(object sender, DataReceivedEventArgs e)
    {
        HandleReceivedData(e.Data, standardOutputWaitHandle, standardOutputBuilder, "output");
    }

    /// <summary>
    /// A null line means the stream ended, so the wait handle is set and WaitAll can return.
    /// ObjectDisposedException is swallowed because a late end-of-stream event can arrive after the
    /// finally block has disposed the handle. If an append fails, for example because it exceeds
    /// the builder's capacity, the failure is logged and the line is dropped.
    /// </summary>
    private static void HandleReceivedData(string data, EventWaitHandle waitHandle, StringBuilder stringBuilder, string dataOrigin)
    {
        if (data == null)
        {
            try
            {
                Log.Debug($"Received end of data for standard {dataOrigin}.");

                waitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
                Log.Debug($"Standard {dataOrigin} handle was already disposed.");
            }

            return;
        }

        try
        {
            stringBuilder.AppendLine(data);
        }
        catch (ArgumentOutOfRangeException e)
        {
            Log.Warn($"Could not append line from standard {dataOrigin}. {e}");
        }
    }

    /// <summary>
    /// Win32Exception and InvalidOperationException become FaultedComponentInstallationException. A
    /// ProcessChildTrackerException is only logged, so execution carries on to read the process id
    /// and poll.
    /// </summary>
    private void StartProcess(ComponentCommand command, IProcessWrapper process, bool shouldTerminateWhenAcsTerminates)
    {
        try
        {
            processService.StartProcess(process, shouldTerminateWhenAcsTerminates);
        }
        catch (Win32Exception e)
        {
            Log.Warn($"Command {command.Executable} could not be executed. " +
                     $"There was an error in opening the associated file. {e}");

            throw new FaultedComponentInstallationException($"Failed to execute command {command}.", e);
        }
        catch (InvalidOperationException e)
        {
            Log.Warn($"Command {command.Executable} could not be executed. {e}");
            throw new FaultedComponentInstallationException($"Failed to execute command {command}.", e);
        }
        catch (ProcessChildTrackerException e)
        {
            Log.Error($"Failed to add the component command to tracker. {e}");
        }
    }

    /// <summary>
    /// Runs the blocking WaitForExit on a thread-pool thread so the async caller is not blocked.
    /// The timeout is truncated to whole milliseconds, so 1.9 ms becomes 1.
    /// </summary>
    private static Task<bool> WaitForExitAsync(IProcessWrapper process, TimeSpan waitDuration)
    {
        return Task.Run(() =>
        {
            return process.WaitForExit((int)waitDuration.TotalMilliseconds);
        });
    }

    // Gets all the children of the process, and then kills everything recursively
    private static void KillProcessTree(int pid)
    {
        // Because the command runs under cmd, the real executable is a child process. The WMI
        // query finds direct children, and the recursion kills descendants depth-first before
        // their parent.
        using (var searcher = new ManagementObjectSearcher($"Select * From Win32_Process Where ParentProcessID={pid}"))
        {
            foreach (var mo in searcher.Get())
            {
                var childProcessId = Convert.ToInt32(mo["ProcessID"], CultureInfo.InvariantCulture);

                KillProcessTree(childProcessId);
            }
        }

        try
        {
            // Kill failures are logged and swallowed for each process, so one process that cannot
            // be killed does not stop the rest of the tree.
            Process.GetProcessById(pid).Kill();
            Log.Info($"Killing process with id {pid} succeeded.");
        }
        catch (ArgumentException e)
        {
            Log.Warn($"Killing the process with id {pid} failed. The process is not running. {e}");
        }
        catch (Win32Exception e)
        {
            // Could not kill - access denied
            Log.Warn($"Killing the process with id {pid} failed. The process could not be terminated. {e}");
        }
        catch (InvalidOperationException e)
        {
            // Could not kill - the process may have exited by the time of the call
            Log.Warn($"Killing the process with id {pid} failed. The process has exited. {e}");
        }
    }

    /// <summary>
    /// Joins four lines: the process id with the exit code, the command, the terminated flag, and
    /// the trimmed standard error.
    /// </summary>
    private static string CreateExceptionMessage(
        ComponentCommand command,
        int processId,
        int exitCode,
        bool terminated,
        string standardError)
    {
        return string.Join(Environment.NewLine,
            $"Command execution for process id {processId} failed with exit code: {exitCode}",
            $"Command: {command}",
            $"Terminated: {terminated}",
            $"Standard Error: {standardError}");
    }
}
