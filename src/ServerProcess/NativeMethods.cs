using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace CA.Core.ServerProcess;

/// <summary>
/// The Windows API call that finds the process of a service (advapi32).
/// </summary>
internal static class NativeMethods
{
    private const int ScStatusProcessInfo = 0;

    [StructLayout(LayoutKind.Sequential)]
    private struct ServiceStatusProcess
    {
        public int ServiceType;
        public int CurrentState;
        public int ControlsAccepted;
        public int Win32ExitCode;
        public int ServiceSpecificExitCode;
        public int CheckPoint;
        public int WaitHint;
        public int ProcessId;
        public int ServiceFlags;
    }

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool QueryServiceStatusEx(SafeHandle hService, int infoLevel, ref ServiceStatusProcess buffer, int bufferSize, out int bytesNeeded);

    /// <summary>
    /// The process the service runs in; throws <see cref="ServiceNativeException"/> when its status
    /// cannot be read or it has no process (it is stopped).
    /// </summary>
    internal static Process GetProcessForService(ServiceController service)
    {
        var status = new ServiceStatusProcess();
        if (!QueryServiceStatusEx(service.ServiceHandle, ScStatusProcessInfo, ref status, Marshal.SizeOf<ServiceStatusProcess>(), out _))
        {
            throw new ServiceNativeException($"Could not query the status of service '{service.ServiceName}': {new Win32Exception().Message}");
        }

        if (status.ProcessId == 0)
        {
            throw new ServiceNativeException($"Service '{service.ServiceName}' has no process.");
        }

        return Process.GetProcessById(status.ProcessId);
    }
}
