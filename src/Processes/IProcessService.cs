namespace CA.Core.Processes;

using System;

/// <summary>
/// Starts processes, optionally tied to this process's lifetime (Processes.Private.ProcessService).
/// </summary>
public interface IProcessService
{
    bool TryStartProcess(IProcessWrapper processWrapper, bool shouldTerminateWhenParentTerminates);

    void StartProcess(IProcessWrapper processWrapper, bool shouldTerminateWhenParentTerminates);

    string GetExecutableOutput(string fileName, string arguments);

    bool TryOpen(Uri uri);
}
