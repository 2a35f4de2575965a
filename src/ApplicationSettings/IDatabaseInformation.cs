namespace CA.Core.ApplicationSettings;

public interface IDatabaseInformation
{
    /// <summary>
    /// Name of the windows database service, changes depending on the product and version
    /// </summary>
    string DatabaseServiceName { get; }
}
