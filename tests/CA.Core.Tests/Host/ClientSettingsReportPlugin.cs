namespace CA.Core.Tests.Host
{
    using CA.Core.ApplicationSettings;
    using CA.Core.SystemReport.Attributes;
    using CA.Core.SystemReport.Private.Plugins;

    using Telvonex.SystemReport.Utilities;

    /// <summary>
    /// The client program's settings part of the report, on the base CA.Core gives for it.
    /// </summary>
    [ClientInformation]
    public class ClientSettingsReportPlugin : ClientSettingsPluginBase
    {
        public ClientSettingsReportPlugin(ILocations locations, IFileSystemOperations fileSystemOperations)
            : base(locations, fileSystemOperations)
        {
        }
    }
}
