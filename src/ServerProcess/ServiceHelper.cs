using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using Telvonex.Core.Logging;
using CA.Core.RegistryAccess;
using CA.Core.Processes;
using Microsoft.Win32;

namespace CA.Core.ServerProcess;

/// <summary>
///     Contains utilities that help with management of the Windows Service Control Manager.
///     For more information on the v2.0 API see here:
///     http://msdn.microsoft.com/en-us/library/168h259k%28v=VS.80%29.aspx
///     http://msdn.microsoft.com/en-us/library/8bh11f1k%28v=VS.80%29.aspx
/// </summary>
public static class ServiceHelper
{
    /// <summary>
    /// Milliseconds, so 180000 is 3 minutes. Used both for the Running wait and for the
    /// process-exit wait.
    /// </summary>
    public const int ServiceWaitTimeout = 180000; // 180 seconds timeout = 3 minutes. Is the .Net commenly used timeout.

    /// <summary>
    ///     Gets the service controller for a given service name.
    /// </summary>
    /// <returns>Null if the specified service was not found</returns>
    public static ServiceController GetService(string serviceName)
    {
        try
        {
            // The constructor does not query the service manager; reading DisplayName does, and
            // throws InvalidOperationException for an unknown service.
            var serviceController = new ServiceController(serviceName);

            if (!string.IsNullOrWhiteSpace(serviceController.DisplayName))
                return serviceController;

            // An empty or whitespace display name counts as not found.
            return null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
        catch (Win32Exception)
        {
            // This exception occurs when this process doesn't have the correct credentials to check the service.
            // In this case we can't do anything with it anyway so just continue as if the service doesn't exist.
            return null;
        }
    }

    /// <summary>
    ///     Gets the service information including the status and version information, if the service is installed. Returns
    ///     information indicating whether the service was installed
    /// </summary>
    public static ServiceInformation GetServiceStateAndVersion(string serviceName)
    {
        // Matches either service name or display name, ignoring case; the first match wins.
        var serviceController = ServiceController.GetServices().FirstOrDefault(svc => string.Equals(svc.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase) || string.Equals(svc.DisplayName, serviceName, StringComparison.OrdinalIgnoreCase));
        if (serviceController is null)
            return new ServiceInformation(ServiceState.Unknown, null);

        var state = ConvertServiceControllerStatus(serviceController.Status);

        // If ImagePath is missing or not an existing file, the version is null.
        var fileVersion = GetFileVersion(GetImagePath(serviceController));

        return new ServiceInformation(state, fileVersion?.ProductVersion);
    }

    /// <summary>
    ///     Stops a given service by service controller
    /// </summary>
    /// <returns>True if service stopped successfully, otherwise false</returns>
    public static bool StopService(ServiceController service)
    {
        // The service must not be null.
        Log.Info("Stop {0} ...", service.DisplayName);
        try
        {
            Log.Info($"Stopping dependent services of: '{service.DisplayName}'");
            // PackageServiceProvider A can be a dependent to PackageServiceProvider B and at the same time be a reverse dependent
            // to PackageServiceProvider B (Provider A depends on Provider B, and Provider B requires Provider A to run).
            // To ensure that this always works StopService is called recursive for all dependent services.
            
            // This always was the case but the ServiceControllers in dependentServices could not been fetched (don't know
            // why!?) using ServiceHelper.GetService(serviceReference.ComponentName). One method to get the ServiceController
            // works (ServiceController.DependentServices) and the whole subset of services was catched and a graceful
            // shutdown could be processed.
            foreach (var dependentService in service.DependentServices)
            {
                // Dependents are stopped first, depth-first. The first failure returns false and
                // this service is left as it was.
                var wasStopped = StopService(dependentService);
                if (wasStopped is false)
                {
                    Log.Warn($"Could not stop one of '{service.DisplayName}' dependent services: '{dependentService.DisplayName}'.");
                    return false;
                }
            }
            
            // Status is cached, and stopping dependents may have changed it.
            service.Refresh();
            switch (service.Status)
            {
                case ServiceControllerStatus.Stopped:
                    Log.Info("Service has already stopped");
                    return true; 
                case ServiceControllerStatus.StartPending:
                    Log.Info("Waiting for service to transition from StartPending to Running state");
                    // Waits for Running before stopping. A timeout throws TimeoutException, which
                    // is caught below and returns false.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(ServiceWaitTimeout));
                    Log.Info("Service has reached Running state, stopping service");
                    service.Stop();
                    break;
                // Already stopping, so no new Stop request; only the process-exit wait below
                // applies.
                case ServiceControllerStatus.StopPending:
                    break;
                default:
                    // Stop only sends the request and does not wait for Stopped.
                    service.Stop();
                    break;
            }
        }
        catch (InvalidOperationException e)
        {
            Log.Warn("Error when stopping service {0}\n{1}", service.DisplayName, e);
            return false;
        }
        catch (Win32Exception e)
        {
            Log.Warn("Error when stopping service {0}\n{1}", service.DisplayName, e);
            return false;
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            Log.Warn("Service has not reached Running state after timeout");
            return false;
        }

        // wait for process to exit
        try
        {
            // Success is judged by the hosting process exiting. If the process cannot be found or
            // awaited, that is logged and the method still returns true.
            using (var serviceProcess = NativeMethods.GetProcessForService(service))
            {
                var startTime = DateTime.Now;
                // A second full timeout. Together with the StartPending wait, the worst case is
                // about 6 minutes.
                if (!serviceProcess.WaitForExit(ServiceWaitTimeout))
                {
                    Log.Warn("Process has not exited after timeout");
                    return false;
                }

                Log.Info("Exiting the service process took {0}", DateTime.Now - startTime);
            }
        }
        catch (ServiceNativeException e)
        {
            Log.Warn("Could not obtain service process\n{0}", e);
        }
        catch (SystemException e)
        {
            Log.Warn("Could not await process exit\n{0}", e);
        }

        return true;
    }

    /// <summary>
    ///     Kill a given service by service controller
    /// </summary>
    /// <returns>True if service got killed successfully, otherwise false</returns>
    public static bool KillService(ServiceController service)
    {
        Log.Info("Kill {0} ...", service.DisplayName);
        try
        {
            var nativeProcess = NativeMethods.GetProcessForService(service);
            // With no process or module path, null is passed to KillProcess and its result
            // returned. Only ServiceNativeException is caught here.
            return ProcessHelper.KillProcess(nativeProcess?.MainModule?.FileName);
        }
        catch (ServiceNativeException e)
        {
            Log.Warn(e);
            return false;
        }
    }

    /// <summary>
    /// Statuses without a counterpart map to Unknown, the same value used for "not installed".
    /// </summary>
    private static ServiceState ConvertServiceControllerStatus(ServiceControllerStatus serviceControllerStatus)
    {
        switch (serviceControllerStatus)
        {
            case ServiceControllerStatus.Running:
                return ServiceState.Running;
            case ServiceControllerStatus.Paused:
                return ServiceState.Paused;
            case ServiceControllerStatus.PausePending:
                return ServiceState.PausePending;
            case ServiceControllerStatus.StartPending:
                return ServiceState.StartPending;
            case ServiceControllerStatus.ContinuePending:
                return ServiceState.ContinuePending;
            case ServiceControllerStatus.StopPending:
                return ServiceState.StopPending;
            case ServiceControllerStatus.Stopped:
                return ServiceState.Stopped;
            default:
                return ServiceState.Unknown;
        }
    }

    private static FileVersionInfo GetFileVersion(string path)
    {
        // File.Exists is false for null or empty paths, so a missing ImagePath yields null.
        if (File.Exists(path))
        {
            return FileVersionInfo.GetVersionInfo(path);
        }

        return null;
    }

    private static string GetImagePath(ServiceController serviceController)
    {
        using RegistryKey baseRegistryKey = RegistryHelper.GetRootKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        // The 64-bit view is read so a 32-bit process also sees the native services key.
        var serviceRegistryKey = baseRegistryKey.OpenSubKey($@"SYSTEM\CurrentControlSet\services\{serviceController.ServiceName}", writable: false);

        if (serviceRegistryKey is not null)
        {
            var imagePathObject = serviceRegistryKey.GetValue("ImagePath");
            if (imagePathObject is not null)
            {
                var imagePath = imagePathObject.ToString();
                // A quoted path such as "C:\a b\svc.exe" -x becomes the text between the first two
                // quotes. Without a closing quote, IndexOf returns -1 and Substring throws.
                if (imagePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    imagePath = imagePath.Substring(1, imagePath.IndexOf('"', 1) - 1);
                }

                return imagePath;
            }
        }

        // Empty string rather than null when the key or value is absent.
        return string.Empty;
    }
}

/// <summary>
///     Contains information about the service status and version.
/// </summary>
public class ServiceInformation
{
    public ServiceInformation(ServiceState state, string version)
    {
        State = state;
        Version = version;
    }

    public ServiceState State { get; private set; }

    public string Version { get; private set; }
}

/// <summary>
/// StopService and KillService catch this type around NativeMethods.GetProcessForService.
/// </summary>
internal class ServiceNativeException : Exception
{
    public ServiceNativeException(string message) : base(message)
    {
    }
}
