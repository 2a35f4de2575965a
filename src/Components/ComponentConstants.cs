namespace CA.Core.Components;

public static class ComponentConstants
{
    /// <summary>
    /// All archive files in the component package should use this extension.
    /// </summary>
    public const string FileExtensionFilter = "*.zip";

    /// <summary>
    /// The name of the file containing the actual data inside the signed zip file.
    /// </summary>
    public const string ComponentFileName = "plugin.zip";

    /// <summary>
    /// The name of the signature file for the component.
    /// </summary>
    public const string SignatureFileName = "signature.sig";

    /// <summary>
    /// The name of the certificate file for the component.
    /// </summary>
    public const string LeafCertificateFileName = "certificate.crt";

    /// <summary>
    /// The name of the signed certificate file for the component.
    /// </summary>
    public const string IntermediateCertificateFileName = "intermediate.crt";

    /// <summary>
    /// The name of the certificate file for the root certificate.
    /// </summary>
    public const string RootCertificateFileName = "root.crt";

    /// <summary>
    /// The name of the metadata file for the component.
    /// </summary>
    public const string MetadataFileName = "metadata.json";

    /// <summary>
    /// The name of the public certificate (root+intermediate) for encryption files,
    /// used by trusted agent to decrypt files.
    /// </summary>
    public const string PublicCertificateFileName = "acspublic.pem";
}
