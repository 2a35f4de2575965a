using System;

namespace CA.Core.Acap;

/// <summary>
/// Acap application file info.
/// </summary>
public class PackageConfAcapApplicationInfo : AcapApplicationInfo
{
    private readonly string applicationMajorVersion;
    private readonly string applicationMinorVersion;
    private readonly string applicationMicroVersion;

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageConfAcapApplicationInfo"/> class.
    /// </summary>
    /// <param name="appName">
    /// The app Name.
    /// </param>
    /// <param name="appType">
    /// The app Type.
    /// </param>
    /// <param name="packageName">
    /// The package Name.
    /// </param>
    /// <param name="applicationId">
    /// The application Id.
    /// </param>
    /// <param name="applicationMajorVersion">
    /// The application Version Major.
    /// </param>
    /// <param name="applicationMinorVersion">
    /// The application Version Minor.
    /// </param>
    /// <param name="applicationMicroVersion">
    /// The application Version Micro.
    /// </param>
    /// <param name="httpCgiPaths">
    /// The http Cgi Paths.
    /// </param>
    public PackageConfAcapApplicationInfo(string appName, string appType, string packageName, string applicationId, string applicationMajorVersion, string applicationMinorVersion, string applicationMicroVersion, string httpCgiPaths)
    {
        // No null checks here, unlike the manifest variant. Missing parts turn up later as version
        // 0.0.
        AppName = appName;
        AppType = appType;
        PackageName = packageName;
        ApplicationId = applicationId;
        HttpCgiPaths = httpCgiPaths;

        this.applicationMajorVersion = applicationMajorVersion;
        this.applicationMinorVersion = applicationMinorVersion;
        this.applicationMicroVersion = applicationMicroVersion;
    }

    /// <inheritdoc />
    public override Version ApplicationVersion
    {
        get
        {
            // An empty or unparsable concatenation yields 0.0. A major part alone, such as "3",
            // also fails to parse, because Version needs at least two parts.
            if (!Version.TryParse(ConcatenateVersionNumbers(), out var version))
            {
                return new Version(0, 0);
            }

            return version;
        }
    }

    private string ConcatenateVersionNumbers()
    {
        // Parts are joined only as far as they are contiguous. A blank minor drops the micro part
        // too. Example: "2", "", "5" gives "2".
        if (string.IsNullOrWhiteSpace(applicationMajorVersion))
        {
            return string.Empty;
        }

        var version = applicationMajorVersion;
        if (string.IsNullOrWhiteSpace(applicationMinorVersion))
        {
            return version;
        }

        version += "." + applicationMinorVersion;
        if (string.IsNullOrWhiteSpace(applicationMicroVersion))
        {
            return version;
        }

        version += "." + applicationMicroVersion;
        return version;
    }
}
