using System;

namespace CA.Core.Acap;

/// <summary>
/// The acap FileInformation.
/// </summary>
public class AcapFileInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AcapFileInfo"/> class.
    /// </summary>
    /// <param name="architecture">
    /// The architecture.
    /// </param>
    /// <param name="downloadUri">
    /// The download URI.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    public AcapFileInfo(AcapArchitecture architecture, Uri downloadUri, string fileName)
    {
        // A null download URI and a null file name are accepted. The local-file entry uses both.
        Architecture = architecture;
        DownloadUrl = downloadUri;
        FileName = fileName;
    }

    /// <summary>
    /// Gets the arhitecture.
    /// </summary>
    public AcapArchitecture Architecture { get; }

    /// <summary>
    /// Gets the download url.
    /// </summary>
    public Uri DownloadUrl { get; }

    /// <summary>
    /// Gets the file name.
    /// </summary>
    public string FileName { get; }
}
