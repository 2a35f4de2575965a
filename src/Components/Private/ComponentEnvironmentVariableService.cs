/*
 * Supplies the eleven ACS_ environment variables given to component commands and expands %NAME%
 * tokens in strings. Values come from deployment, path, certificate, port, admin and product
 * settings, and admin settings fall back to server defaults when unset. CreateComponentEnvironment
 * builds a fresh dictionary on each call. The command executor merges it into the process
 * environment, and ExpandString reuses it for substitution.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CA.Core.ApplicationSettings;
using CA.Core.Certificates;
using CA.Core.Telemetering;

namespace CA.Core.Components.Private;

internal class ComponentEnvironmentVariableService : IComponentEnvironmentVariableService
{
    private readonly IDeploymentEnvironmentProvider deploymentEnvironmentProvider;
    private readonly ISharedComponentPaths sharedComponentPaths;
    private readonly ICertificateLocations certificateLocations;
    private readonly IIncomingPortsSettings incomingPortsSettings;
    private readonly IServerAdminSettings serverAdminSettings;
    private readonly IServerDefaultValues serverDefaultValues;
    private readonly IProductInformation productInformation;
    private readonly ILocations locations;

    public ComponentEnvironmentVariableService(
        IDeploymentEnvironmentProvider deploymentEnvironmentProvider,
        ISharedComponentPaths sharedComponentPaths,
        ICertificateLocations certificateLocations,
        IIncomingPortsSettings incomingPortsSettings,
        IServerAdminSettings serverAdminSettings,
        IServerDefaultValues serverDefaultValues,
        IProductInformation productInformation,
        ILocations locations)
    {
        this.deploymentEnvironmentProvider = deploymentEnvironmentProvider;
        this.sharedComponentPaths = sharedComponentPaths;
        this.certificateLocations = certificateLocations;
        this.incomingPortsSettings = incomingPortsSettings;
        this.serverAdminSettings = serverAdminSettings;
        this.serverDefaultValues = serverDefaultValues;
        this.productInformation = productInformation;
        this.locations = locations;
    }

    public IDictionary<string, string> CreateComponentEnvironment(ComponentContext componentContext)
    {
        var environment = deploymentEnvironmentProvider.GetDeploymentEnvironment();
        // A null admin value means not set, so the server default is used; the backup directory
        // below follows the same rule.
        var firewallConfigured = serverAdminSettings.GetIsFirewallConfigured() ?? serverDefaultValues.IsFirewallConfigured;
        var backupDirectory = serverAdminSettings.GetBackupDirectory() ?? serverDefaultValues.DefaultDatabaseBackupDir;
        var reverseProxyPort = serverAdminSettings.GetReverseProxyPort();

        // An unset reverse proxy port becomes an empty string. Numbers use the invariant culture,
        // so the text does not depend on the machine locale.
        return new Dictionary<string, string>
        {
            {
                "ACS_DEPLOYMENT_ENVIRONMENT",
                environment.ToString()
            },
            {
                "ACS_COMPONENT_DATA_PATH",
                sharedComponentPaths.GetComponentDataPath(componentContext)
            },
            {
                "ACS_COMPONENT_INSTALLATION_PATH",
                sharedComponentPaths.GetComponentInstallationPath(componentContext)
            },
            {
                "ACS_COMPONENT_INSTALLATION_PATH_UNVERSIONED",
                sharedComponentPaths.GetComponentInstallationPathUnversioned(componentContext)
            },
            {
                "ACS_FIREWALL_CONFIGURATION",
                firewallConfigured.ToString()
            },
            {
                "ACS_CERTIFICATE_AUTHORITY_PATH",
                certificateLocations.CertificateAuthorityFile
            },
            {
                "ACS_REVERSE_PROXY",
                reverseProxyPort is null ? string.Empty : reverseProxyPort.Value.ToString(CultureInfo.InvariantCulture)
            },
            {
                "ACS_PORT_NUMBER_BASE",
                incomingPortsSettings.MainHttpPort.ToString(CultureInfo.InvariantCulture)
            },
            {
                "ACS_BACKUP_ARCHIVES_PATH",
                backupDirectory
            },
            {
                "ACS_PRODUCT_VERSION",
                productInformation.ProductVersion
            },
            {
                "ACS_CLIENT_INSTALLER_PATH",
                GetClientInstallerFilePath()
            }
        };
    }

    /// <summary>
    /// Operating system variables are expanded first, and unknown names stay as %NAME% for the
    /// component pass, so an operating system variable sharing an ACS_ name wins. Example:
    /// %ACS_COMPONENT_DATA_PATH%\logs becomes the component data path followed by \logs.
    /// Replacement is ordinal, so the case must match exactly, and the whole environment is rebuilt
    /// on every call.
    /// </summary>
    public string ExpandString(string path, ComponentContext componentContext)
    {
        path = Environment.ExpandEnvironmentVariables(path);
            
        // Other environment variables can be provided by ACS
        return CreateComponentEnvironment(componentContext).Aggregate(path, (current, pair) =>
            current.Replace("%" + pair.Key + "%", pair.Value, StringComparison.Ordinal));
    }

    /// <summary>
    /// Returns the Setups folder under the server installation path.
    /// </summary>
    private string GetClientInstallerFilePath()
    {
        return Path.Combine(locations.ServerInstallationPath, "Setups");
    }
}
