namespace CA.Core.Processes;

using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The members of <see cref="Process"/> that <see cref="ProcessWrapper"/> hands on.
/// </summary>
public interface IProcessWrapper : IDisposable
{
    event EventHandler Exited;

    event DataReceivedEventHandler ErrorDataReceived;

    event DataReceivedEventHandler OutputDataReceived;

    bool EnableRaisingEvents { get; set; }

    bool HasExited { get; }

    int Id { get; }

    int ExitCode { get; }

    nint Handle { get; }

    ProcessStartInfo StartInfo { get; set; }

    StreamReader StandardError { get; }

    StreamReader StandardOutput { get; }

    void BeginErrorReadLine();

    void BeginOutputReadLine();

    void Kill();

    void WaitForExit();

    bool WaitForExit(int milliseconds);

    bool Start();
}
