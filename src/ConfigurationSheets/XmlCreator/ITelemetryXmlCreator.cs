namespace CA.Core.ConfigurationSheets.XmlCreator;

/// <summary>
/// Adds telemetry data to the sheet, leaving out Guids.
/// </summary>
public interface ITelemetryXmlCreator
{
    /// <summary>
    /// Generates base xml for component telemetry information.
    /// </summary>
    /// <param name="document">Document to add generated data</param>
    /// <remarks>
    /// Guids shouldn't be included in this xml, so this is automatically done for administrators.
    /// </remarks>
    void Generate(ConfigurationSheet document);
}
