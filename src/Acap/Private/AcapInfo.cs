using System;

namespace CA.Core.Acap.Private;

/// <summary>
/// Acap constant info
/// </summary>
internal class AcapInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AcapInfo"/> class.
    /// </summary>
    /// <param name="name">
    /// The name.
    /// </param>
    /// <param name="applicationId">
    /// The id of the ACAP.
    /// </param>
    /// <param name="minimumEmbeddedDevelopmentVersion">
    /// The minimum embedded development version.
    /// </param>
    public AcapInfo(string name, string applicationId, Version minimumEmbeddedDevelopmentVersion)
    {
        // Name and ID may be null, as for the local-file entry.
        Name = name;
        MinimumEmbeddedDevelopmentVersion = minimumEmbeddedDevelopmentVersion;
        ApplicationId = applicationId;
    }

    /// <summary>
    /// Gets the application name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the application id.
    /// </summary>
    public string ApplicationId { get; }

    /// <summary>
    /// Gets the minimum embedded development version.
    /// </summary>
    public Version MinimumEmbeddedDevelopmentVersion { get; }
}
