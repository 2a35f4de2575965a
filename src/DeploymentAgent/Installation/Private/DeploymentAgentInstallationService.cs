/*
 * Installs, uninstalls and reports the state of a Deployment Agent kept in a folder beside the
 * executing assembly, by running installer executables and checking the file system and Windows
 * services. Install, uninstall and state queries all take the same lock, so they don't overlap
 * within the single instance. The agent counts as installed when its uninstaller file is present;
 * a matching Windows service without that file counts as an external installation. Install queries
 * the state first and only then takes the lock, so the two are separate lock holds.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using System.ServiceProcess;
using CA.Core.ApplicationSettings;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Threading;

namespace CA.Core.DeploymentAgent.Installation.Private
{
    [SingleInstance]
    internal class DeploymentAgentInstallationService : IDeploymentAgentInstallationService
    {
        /// <summary>
        /// Serializes install, uninstall and state queries; each caller holds it through a using
        /// block.
        /// </summary>
        private readonly AsyncLock installLock = new AsyncLock();
        /// <summary>
        /// Limit on waiting for the lock when the install checks the state first.
        /// </summary>
        private readonly TimeSpan getInstallStateTimeout = TimeSpan.FromMilliseconds(30000);

        public DeploymentAgentInstallationService(ILocations locations)
        {
            Locations = locations;
        }

        private ILocations Locations { get; }

        public async Task InstallDeploymentAgentAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // The caller's token is not used for this wait, only the 30-second limit. The lock is
            // released before the install takes it again below, so the state can change between
            // the two.
            if (await GetInstallationStateAsync(getInstallStateTimeout) == DeploymentAgentState.ExternallyInstalled)
            {
                Log.Info("Deployment Agent has already been installed outside ACS");
                // Only the external case stops the install; Installed and NotInstalled both go on
                // to run the installer.
                throw new DeploymentAgentException("Deployment Agent has already been installed outside ACS");
            }

            using (await installLock.LockAsync(ct))
            {
                await InstallDeploymentAgentInternalAsync(ct);
            }
        }

        public async Task UninstallDeploymentAgentAsync(CancellationToken ct)
        {
            Log.Debug("Uninstalling the Deployment Agent");
            ct.ThrowIfCancellationRequested();

            // Held until the uninstaller has exited and its file is gone, so a state query waiting
            // on the lock sees the final result.
            using (await installLock.LockAsync(ct))
            {
                // The uninstaller runs from inside the installation folder. Its existence is not
                // checked here, so a missing file surfaces from RunExeAsync as a
                // DeploymentAgentException.
                var installDir = GetInstalledAgentPath();
                var uninstallerFilename = Path.Combine(installDir, DeploymentAgentConstants.NameOfUninstaller);
                // The logs folder fills both {0} slots in the uninstaller argument template.
                var arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    Configuration.UninstallerArguments,
                    Locations.ServerLogsFolderPathCurrentVersion);

                Log.Debug($@"Path and arguments to run uninstall: {uninstallerFilename} {arguments}");

                var uninstallerStartInfo = CreateProcessStartInfo(uninstallerFilename, arguments);
                // The last point where cancellation is honoured before the process starts;
                // RunExeAsync takes no token, so a running uninstaller is not stopped.
                ct.ThrowIfCancellationRequested();

                await RunExeAsync(uninstallerStartInfo);
                // IsInstalled keys off the uninstaller file, so the method waits for that file to
                // vanish as well as for the process to exit.
                await WaitForUninstallerToBeRemovedAsync(ct);
            }
        }

        public async Task<DeploymentAgentState> GetInstallationStateAsync(TimeSpan maxWaitTime)
        {
            try
            {
                // The token source cancels itself after maxWaitTime. That bounds only the wait for
                // the lock, not the checks made once it is held.
                using (var cts = new CancellationTokenSource(maxWaitTime))
                using (await installLock.LockAsync(cts.Token))
                {
                    // The file check comes first: when both the uninstaller file and the service
                    // are present, the result is Installed, not ExternallyInstalled.
                    if (IsInstalled())
                    {
                        Log.Debug("Deployment Agent is currently installed");
                        return DeploymentAgentState.Installed;
                    }

                    if (ServiceExists())
                    {
                        Log.Debug("Deployment Agent is installed outside ACS.");
                        return DeploymentAgentState.ExternallyInstalled;
                    }

                    Log.Debug("Deployment Agent is not installed");
                    return DeploymentAgentState.NotInstalled;
                }
            }
            catch (TaskCanceledException)
            {
                Log.Warn($"Failed to get deployment agent state after waiting for {maxWaitTime}");
                // Rethrown after logging, so callers still see the cancellation.
                throw;
            }
        }

        private async Task InstallDeploymentAgentInternalAsync(CancellationToken ct)
        {
            var installerProcessStartInfo = CreateAgentInstallerStartInfo();

            Log.Debug($@"Running installer: {installerProcessStartInfo.FileName} with argument: {installerProcessStartInfo.Arguments}");
            ct.ThrowIfCancellationRequested();

            await RunExeAsync(installerProcessStartInfo);
        }        

        /// <summary>
        /// Waits until the uninstaller is no longer present in the installation directory.
        /// </summary>
        private async static Task WaitForUninstallerToBeRemovedAsync(CancellationToken ct)
        {
            // Nothing bounds this loop but the token: if the file stays, polling continues every
            // 50 ms until ct is cancelled and Task.Delay throws.
            while (IsInstalled())
            {
                await Task.Delay(50, ct);
            }
        }

        private ProcessStartInfo CreateAgentInstallerStartInfo()
        {
            // The installer is looked for beside the executing assembly, and the agent is
            // installed into a subfolder of that same directory.
            var deploymentInstallerFilePath = Path.Combine(GetExecutingAssemblyPath(), DeploymentAgentConstants.NameOfInstaller);
            var installDir = GetInstalledAgentPath();

            var installerArguments = string.Format(
                CultureInfo.InvariantCulture,
                Configuration.InstallerArguments,
                installDir, 
                Locations.ServerLogsFolderPathCurrentVersion);

            Log.Debug($@"Path and arguments to run install: {deploymentInstallerFilePath} {installerArguments}");
            return CreateProcessStartInfo(deploymentInstallerFilePath, installerArguments);
        }

        private static ProcessStartInfo CreateProcessStartInfo(string fileName, string arguments)
        {
            return new ProcessStartInfo
            {
                // Hide any processes that may be started. Inno apparently does some stuff with scheduled tasks that by default will popup a Command window.
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = fileName,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = arguments
            };
        }

        private static Task RunExeAsync(ProcessStartInfo startInfo)
        {
            // Starting the process and the blocking wait both run inside the delegate, so the
            // returned task completes only after the process exits.
            return LongRunningTask.Run(() =>
            {
                try
                {
                    // Process.Start may return null, in which case there is nothing to wait on and
                    // completion is still logged. The exit code is never read, so a failing
                    // installer still completes normally.
                    using (var process = Process.Start(startInfo))
                    {
                        // wait until exit
                        process?.WaitForExit();
                        Log.Debug($"{startInfo.FileName} finished execution");
                    }
                }
                catch (FileNotFoundException ex)
                {
                    throw new DeploymentAgentException("Could not find the file to run", ex);
                }
                catch (Win32Exception ex)
                {
                    throw new DeploymentAgentException("Can not run the exe", ex);
                }
            });
        }

        private static string GetExecutingAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static bool IsInstalled()
        {
            var executablePath = Path.Combine(GetInstalledAgentPath(), DeploymentAgentConstants.NameOfUninstaller);

            return File.Exists(executablePath);
        }

        private static string GetInstalledAgentPath()
        {
            return Path.Combine(GetExecutingAssemblyPath(), DeploymentAgentConstants.NameOfInstallationFolder);
        }

        private static bool ServiceExists()
        {
            try
            {
                // Service names are compared case-insensitively.
                return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, DeploymentAgentConstants.NameOfWindowsService, StringComparison.OrdinalIgnoreCase));
            }
            catch (Win32Exception win32Exception)
            {
                Log.Warn($"Could not read windows services: {win32Exception}");
                // The Win32Exception details are logged here, because the thrown exception carries
                // only a message.
                throw new DeploymentAgentException("Could not read windows services");
            }
        }        
    }
}
