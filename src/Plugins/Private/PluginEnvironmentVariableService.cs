/*
 * Builds the environment variables handed to plugin processes and expands paths that refer to
 * them. CreatePluginEnvironment gathers five ACS_ values from the deployment environment, the
 * shared plugin paths, the firewall setting and the certificate authority file. ExpandString first
 * expands machine environment variables, then replaces %NAME% tokens for those five values. Both
 * values are fetched again on every call, so settings changed between calls show up.
 */
using System.Collections.Generic;
using System.Linq;
using CA.Core.ApplicationSettings;
using CA.Core.Certificates;
using CA.Core.Environments;

namespace CA.Core.Plugins.Private
{
	internal class PluginEnvironmentVariableService : IPluginEnvironmentVariableService
	{
		private readonly IDeploymentEnvironmentProvider deploymentEnvironmentProvider;
		private readonly ISharedPluginPaths sharedPluginPaths;
		private readonly ICertificateLocations certificateLocations;
		private readonly IServerAdminSettings serverAdminSettings;

		public PluginEnvironmentVariableService(IDeploymentEnvironmentProvider deploymentEnvironmentProvider, ISharedPluginPaths sharedPluginPaths, ICertificateLocations certificateLocations, IServerAdminSettings serverAdminSettings)
		{
			this.deploymentEnvironmentProvider = deploymentEnvironmentProvider;
			this.sharedPluginPaths = sharedPluginPaths;
			this.certificateLocations = certificateLocations;
			this.serverAdminSettings = serverAdminSettings;
		}

		public IDictionary<string, string> CreatePluginEnvironment(PluginContext pluginContext)
		{
			var deploymentEnvironment = this.deploymentEnvironmentProvider.GetDeploymentEnvironment();
			var isFirewallConfigured = this.serverAdminSettings.GetIsFirewallConfigured();
			// Data and installation paths depend on the plugin's name (and version, for
			// installation), so each plugin gets its own folders.
			return new Dictionary<string, string>{
				{"ACS_DEPLOYMENT_ENVIRONMENT", deploymentEnvironment.ToString()},
				{"ACS_COMPONENT_DATA_PATH", sharedPluginPaths.GetPluginDataPath(pluginContext)},
				{"ACS_COMPONENT_INSTALLATION_PATH", sharedPluginPaths.GetPluginInstallationPath(pluginContext)},
				{"ACS_FIREWALL_CONFIGURATION", isFirewallConfigured.ToString()},
				{"ACS_CERTIFICATE_AUTHORITY_PATH", certificateLocations.CertificateAuthorityFile }
			};
		}

		public string ExpandString(string path, PluginContext pluginContext)
		{
			// Machine variables are expanded first, so a machine variable that shares a name with
			// an ACS_ key wins, because its token is gone before the plugin values are applied.
			string expandedPath = global::System.Environment.ExpandEnvironmentVariables(path);
			var environmentVariables = this.CreatePluginEnvironment(pluginContext);
			// Example: "%ACS_COMPONENT_DATA_PATH%\logs" becomes the plugin data path plus "\logs".
			// Token matching uses ordinal string.Replace, so it is case-sensitive.
			return environmentVariables.Aggregate(expandedPath, (current, pair) => current.Replace("%" + pair.Key + "%", pair.Value));
		}
	}
}
