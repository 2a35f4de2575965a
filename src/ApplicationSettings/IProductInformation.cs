namespace CA.Core.ApplicationSettings;

public interface IProductInformation
{
    /// <summary>
    /// Read-only product identity values used in UI text and installer compatibility.
    /// </summary>
    string CompanyName { get; }

    string ProductName { get; }

    string ProductUIName { get; }

    /// <summary>
    /// Return the full UI-name for this product with nonbreakable strings
    /// </summary>
    string ProductUIFullName { get; }

    /// <summary>
    /// Return the same string as in ProductUIFullName, but returns normal space instead of nonbreakable space.
    /// This is done to retain compatibility with old implementations of the setup.
    /// </summary>
    string ProductLegacyFullName { get; }

    string ProductVersion { get; }

    /// <summary>
    /// The file version of the product, e.g. "5.12.3"; versioned folders are named after it.
    /// </summary>
    string FileVersion { get; }

    string Copyright { get; }

    /// <summary>
    /// This is the enum that callers are meant to read through this interface.
    /// </summary>
    TelvonexProduct TelvonexProduct { get; }

    TelvonexProductType TelvonexProductType { get; }
}
