using System;

namespace CA.Core.OS;

/// <summary>
/// Reads and writes environment variables of the process, the user or the machine.
/// </summary>
public interface IEnvironmentVariableService
{
    /// <summary>
    /// False when the variable is not set or may not be read.
    /// </summary>
    bool TryGetEnvironmentVariable(string varName, EnvironmentVariableTarget target, out string value);

    void SetEnvironmentVariable(string varName, string value, EnvironmentVariableTarget target);

    void UnsetEnvironmentVariable(string varName, EnvironmentVariableTarget target);
}
