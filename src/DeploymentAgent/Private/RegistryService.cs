/*
 * Reads the agent's URL, user name and password as string values from the registry for the
 * factory. Each read opens its own accessor and treats a missing or empty value as a
 * DeploymentAgentException, the one error type the factory retries on. The URL read also converts
 * a malformed value into that type.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using CA.Core.RegistryAccess;

namespace CA.Core.DeploymentAgent.Private
{
    /// <summary>
    /// Reads the agent settings from HKLM\Software\Telvonex Communications\TELVONEX Deployment Agent in the
    /// 64-bit registry view.
    /// </summary>
    public class RegistryService : IRegistryService
    {
        private static readonly string SoftwareKeyName = "Software";
        private static readonly string TelvonexCompanyKeyName = "Telvonex Communications";
        private static readonly string DeploymentAgentKeyName = "TELVONEX Deployment Agent";
        private static readonly string DeploymentAgentUrlKey = "TELVONEX_DM_URL";
        private static readonly string DeploymentAgentUserKey = "TELVONEX_DM_USER";
        private static readonly string DeploymentAgentPasswordKey = "TELVONEX_DM_PASSWORD";

        /// <summary>
        /// Relative to the hive and view that GetFromRegistry passes to RegistryAccessor.
        /// </summary>
        private static string DeploymentAgentRootPath => $"{SoftwareKeyName}\\{TelvonexCompanyKeyName}\\{DeploymentAgentKeyName}";

        public Uri GetDeploymentAgentUri()
        {
            var deploymentAgentUriString = GetFromRegistry(DeploymentAgentUrlKey);

            try
            {
                // A value that is not an absolute URI, such as a bare host name without a scheme,
                // raises UriFormatException here.
                return new Uri(deploymentAgentUriString);
            }
            catch (UriFormatException)
            {
                throw new DeploymentAgentException("Could not convert to URI!");
            }
        }

        public string GetDeploymentAgentUser()
        {
            return GetFromRegistry(DeploymentAgentUserKey);
        }

        public string GetDeploymentAgentPassword()
        {
            return GetFromRegistry(DeploymentAgentPasswordKey);
        }

        private static string GetFromRegistry(string registryKey)
        {
            // A fresh accessor is created for each value, so the three reads in one factory
            // attempt are separate registry lookups.
            var registryAccessor = new RegistryAccessor(RegistryHive.LocalMachine, RegistryView.Registry64, DeploymentAgentRootPath);

            var value = registryAccessor.GetString(registryKey);

            // Null and empty are treated alike, so a value that exists but is blank also counts as
            // unreadable.
            if (string.IsNullOrEmpty(value))
            {
                throw new DeploymentAgentException(
                    string.Format(CultureInfo.InvariantCulture, "Registry key {0} could not be read!", registryKey));
            }

            return value;
        }
    }
}
