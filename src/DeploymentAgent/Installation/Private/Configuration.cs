namespace CA.Core.DeploymentAgent.Installation.Private
{
    /// <summary>
    /// See http://www.jrsoftware.org/ishelp/topic_setupcmdline.htm for more details about the Inno Setup command line
    /// </summary>
    internal static class Configuration
    {
        /// <summary>
        /// The argument for installer
        /// VERYSILENT
        ///          - No installation screen, where the installer be completely silent.
        /// SUPPRESSMSGBOXES  
        ///          - Suppresses all message boxes
        /// DIR      - The path to the where the agent should be installed
        /// LOG      - The path to the installation log file
        /// </summary>
        public static string InstallerArguments => "/VERYSILENT /SUPPRESSMSGBOXES \"/DIR={0}\" \"/LOG={1}\\DeploymentAgentSetup_Install.log\"";

        /// <summary>
        /// Argument for uninstaller
        /// VERYSILENT
        ///          - No installation screen, where the installer be completely silent.
        /// SUPPRESSMSGBOXES  
        ///          - Suppresses all message boxes
        /// LogFolderPath
        ///          - The folder where logs are written
        /// LOG      - The path to the uninstallation log file
        /// </summary>
        public static string UninstallerArguments => "/VERYSILENT /SUPPRESSMSGBOXES \"/LogFolderPath={0}\\\" \"/LOG={0}\\DeploymentAgentSetup_Uninstall.log\"";
    }
}
