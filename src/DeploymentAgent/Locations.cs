/*
 * Builds the agent's data folder under the machine-wide common application data folder, with a
 * bundles subfolder beneath it; both paths are recomputed on each access.
 */
using System;
using System.IO;

namespace CA.Core.DeploymentAgent
{
    public static class Locations
    {
        public static string DeploymentAgentSourceDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Telvonex Communications\TELVONEX Connect\Deployment Agent");
        public static string BundlesSourceDirectory => Path.Combine(DeploymentAgentSourceDirectory, "bundles");
    }
}
