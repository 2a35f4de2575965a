/*
 * Starts child processes and can place them in one job object that all calls share, so they can be
 * tied to the parent's lifetime. It also captures a command's standard output and opens URIs
 * through the shell. TryStartProcess and StartProcess both start the wrapper first and then
 * register it through TryAddChildProcess. The first reports a failed registration as false, while
 * the second throws. The job handle is created on the first registration, under a lock, so
 * concurrent starts share one job object.
 */
namespace CA.Core.Processes.Private;

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Processes;

/// <summary>
/// Makes it possible to start a process and terminate it when the parent terminates.
/// </summary>
[SingleInstance]
public class ProcessService : IProcessService
{
    /// <summary>
    /// Guards creation and use of jobHandle, which this one instance shares across all callers.
    /// </summary>
    private readonly object jobHandleLock = new();
    /// <summary>
    /// Zero means no job object exists yet; it is set on the first successful creation and is not
    /// reset in this class.
    /// </summary>
    private IntPtr jobHandle = IntPtr.Zero;

    public bool TryStartProcess(
        IProcessWrapper processWrapper,
        bool shouldTerminateWhenParentTerminates)
    {
        Parameter.RequiresNotNull(processWrapper);

        try
        {
            processWrapper.Start();

            // Registration comes after Start because the wrapper's Handle exists only once the
            // process is running. If registration fails, the process stays running and false is
            // returned.
            if (shouldTerminateWhenParentTerminates && !TryAddChildProcess(processWrapper))
            {
                Log.Debug("Adding the process to the child tracker unsuccessful.");
                return false;
            }
            Log.Debug($"Start process successful? {!processWrapper.HasExited}");
            // A process that exits at once also yields false, even though Start succeeded.
            return !processWrapper.HasExited;
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            Log.Error("Could not start process: {0}", e);
            return false;
        }
    }

    public void StartProcess(
        IProcessWrapper processWrapper,
        bool shouldTerminateWhenParentTerminates)
    {
        Parameter.RequiresNotNull(processWrapper);

        processWrapper.Start();

        if (shouldTerminateWhenParentTerminates && !TryAddChildProcess(processWrapper))
        {
            // Unlike TryStartProcess, exceptions from Start propagate here, and the started
            // process keeps running when this throws.
            throw new ProcessChildTrackerException("Failed to add the process to the child tracker");
        }

        Log.Debug($"Start process successful? {!processWrapper.HasExited}");
    }

    public string GetExecutableOutput(string fileName, string arguments)
    {
        var procStart = new Process
        {
            StartInfo =
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = fileName,
                Arguments = arguments
            }
        };

        procStart.Start();
        // The whole output is read before WaitForExit, so the child cannot stall on a full output
        // pipe while this side waits for it to exit.
        var result = procStart.StandardOutput.ReadToEnd();
        procStart.WaitForExit();

        return result;
    }

    public bool TryOpen(Uri uri)
    {
        Parameter.RequiresNotNull(uri);

        // Shell execution hands the URI to whatever handler the system has registered for its
        // scheme.
        var startInfo = new ProcessStartInfo
        {
            UseShellExecute = true,
            FileName = uri.AbsoluteUri
        };

        try
        {
            Log.Info($"Opening ({uri.AbsoluteUri})");
            // Disposing releases only the local Process object; the launched handler is
            // unaffected.
            using var proc = new Process
            {
                StartInfo = startInfo
            };

            proc.Start();
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            Log.Warn($"Could not open {uri.AbsoluteUri} : {e}");
            return false;
        }

        return true;
    }

    private bool TryAddChildProcess(IProcessWrapper childProcessWrapper)
    {
        lock (jobHandleLock)
        {
            if (jobHandle == IntPtr.Zero)
            {
                // Creation happens inside the lock, so two concurrent first registrations cannot
                // create two job objects.
                var success = JobObject.NativeMethods.TryCreateJobObject(out jobHandle);
                if (!success)
                {
                    return false;
                }
            }

            if (!JobObject.NativeMethods.AssignProcessToJobObject(jobHandle, childProcessWrapper.Handle))
            {
                // The error code is read straight after the native call, before any other call can
                // replace it.
                Log.Warn($"Failed to assign process to job object. Error: {Marshal.GetLastWin32Error()}");
                return false;
            }
            return true;
        }
    }
}
