/*
 * Stops every running process whose executable path matches a given path, and runs an executable
 * synchronously to get its exit code. KillProcess narrows the candidates by file name, then
 * compares full module paths case-insensitively, so same-named programs in other folders are left
 * alone. Each matching process gets up to five kill attempts before the method gives up.
 */
namespace CA.Core.Processes;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Telvonex.Core.Logging;

public static class ProcessHelper
{
    /// <summary>
    /// Returns true when nothing matches. Returns false for a blank path, when a process survives
    /// all attempts, or on an exception such as being unable to read MainModule; in those cases
    /// later candidates are not tried.
    /// </summary>
    public static bool KillProcess(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            Log.Error("Missing process path");
            return false;
        }

        try
        {
            // For a path ending in "tool.exe" this gives "tool", which is the form
            // GetProcessesByName expects.
            var processName = Path.GetFileNameWithoutExtension(path);
            var executableFile = new FileInfo(path);
            var processList = Process.GetProcessesByName(processName);
            foreach (var process in processList)
            {
                if (process.MainModule.FileName.Equals(executableFile.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info("Kill process: {0} with Id: {1}", processName, process.Id);

                    const int maxAttempts = 5;
                    var killed = false;
                    for (var attempt = 0; attempt < maxAttempts; attempt++)
                    {
                        Log.Info("Trying to kill attempt {0} of {1}", attempt + 1, maxAttempts);
                        try
                        {
                            // InvalidOperationException is swallowed because the process may
                            // already have exited; the existence check below decides the outcome.
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                        }

                        Log.Info("Waiting for process to stop");
                        // Each wait lasts at most 5000 ms, so a process that will not die costs
                        // about 25 seconds over five attempts, plus the scans.
                        process.WaitForExit(5000);
                        Log.Info("Waited for process to stop.");

                        Log.Info("Checking if the process is killed.");
                        // A fresh snapshot of all processes is taken and searched by Id to confirm
                        // the process is gone.
                        if (Process.GetProcesses().Any(p => p.Id == process.Id))
                        {
                            Log.Info("Unable to kill the process.");
                        }
                        else
                        {
                            Log.Info("The process is killed.");
                            killed = true;
                            break;
                        }
                    }

                    // Every process with a matching path is handled; one that survives makes the
                    // result false.
                    if (!killed)
                        return false;
                }
            }
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            Log.Error("Error when killing process: {0}. {1}", path, e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Run the specified exe file with arguments
    /// </summary>
    /// <param name="exeFilePath">exe path</param>
    /// <param name="args">arguments</param>
    /// <param name="useShellExecute">whether to start the program through the operating system shell</param>
    /// <returns>The exit code of the program specifed.</returns>
    public static int Exec(string exeFilePath, string args, bool useShellExecute = false)
    {
        var process = Process.Start(new ProcessStartInfo
        {
            FileName = exeFilePath,
            Arguments = args,
            CreateNoWindow = true,
            UseShellExecute = useShellExecute,
            WindowStyle = ProcessWindowStyle.Hidden,
        })!;
        // Blocks with no timeout until the program exits.
        process.WaitForExit();
        return process.ExitCode;
    }
}
