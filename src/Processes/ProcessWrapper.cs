/*
 * Forwards each IProcessWrapper member one-to-one to a single owned Process, so callers such as
 * ProcessService can work against the interface. StartInfo must be set before Start. Start must
 * run before Id, Handle, HasExited or the streams are used. Dispose releases the Process.
 */
namespace CA.Core.Processes;

using System;
using System.Diagnostics;
using System.IO;

public sealed class ProcessWrapper : IProcessWrapper
{
    /// <summary>
    /// Created together with the wrapper and owned by it, so disposing the wrapper disposes the
    /// Process.
    /// </summary>
    private readonly Process process = new();

    public event EventHandler Exited
    {
        add => process.Exited += value;
        remove => process.Exited -= value;
    }

    public event DataReceivedEventHandler ErrorDataReceived
    {
        add => process.ErrorDataReceived += value;
        remove => process.ErrorDataReceived -= value;
    }

    public event DataReceivedEventHandler OutputDataReceived
    {
        add => process.OutputDataReceived += value;
        remove => process.OutputDataReceived -= value;
    }

    /// <summary>
    /// Must be true before Exited is raised.
    /// </summary>
    public bool EnableRaisingEvents
    {
        get => process.EnableRaisingEvents;
        set => process.EnableRaisingEvents = value;
    }

    public bool HasExited => process.HasExited;

    public int Id => process.Id;

    public int ExitCode => process.ExitCode;

    /// <summary>
    /// This is the handle ProcessService assigns to its job object.
    /// </summary>
    public nint Handle => process.Handle;

    public ProcessStartInfo StartInfo
    {
        get => process.StartInfo;
        set => process.StartInfo = value;
    }

    public StreamReader StandardError => process.StandardError;

    public StreamReader StandardOutput => process.StandardOutput;

    /// <summary>
    /// ErrorDataReceived fires only after this is called, and only when error output is redirected
    /// in StartInfo.
    /// </summary>
    public void BeginErrorReadLine()
    {
        process.BeginErrorReadLine();
    }

    public void Kill()
    {
        process.Kill();
    }

    public void WaitForExit()
    {
        process.WaitForExit();
    }

    public bool WaitForExit(int milliseconds)
    {
        return process.WaitForExit(milliseconds);
    }

    public void Dispose()
    {
        process.Dispose();
    }

    public bool Start()
    {
        return process.Start();
    }

    /// <summary>
    /// OutputDataReceived fires only after this is called, and only when output is redirected.
    /// </summary>
    public void BeginOutputReadLine()
    {
        process.BeginOutputReadLine();
    }
}
