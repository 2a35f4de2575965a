namespace CA.Core.ConfigurationSheets.XmlCreator;

/// <summary>
/// Adds feature toggle data to the sheet, leaving out Guids.
/// </summary>
public interface IFeatureToggleXmlCreator
{
    /// <summary>
    /// Generates base xml for component feature toggles.
    /// </summary>
    /// <param name="document">Document to add generated data</param>
    /// <remarks>
    /// Guids shouldn't be included in this xml, so this is automatically done for administrators.
    /// </remarks>
    void Generate(ConfigurationSheet document);
}
