namespace CA.Core.ApplicationSettings;

/// <summary>
/// TelvonexProduct is marked public so it can be accessed by XmlSerializer
/// Don't use elsewhere, instead use IProductInformation
/// </summary>
public enum TelvonexProduct
{
    /// <summary>
    /// The default value, 0, is what a missing setting deserializes to.
    /// </summary>
    Unknown,
    TelvonexCameraStation,
}
