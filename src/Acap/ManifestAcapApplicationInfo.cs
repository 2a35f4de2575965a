using System;
using Telvonex.Core.Contracts;

namespace CA.Core.Acap;

/// <summary>
/// Acap application file info of a acap file having one of the following formats: cgi, eap, tar.gz.
/// </summary>
internal class ManifestAcapApplicationInfo : AcapApplicationInfo
{
    private readonly string applicationVersion;

    /// <summary>
    /// Initializes a new instance of the <see cref="ManifestAcapApplicationInfo"/> class.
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
    /// <param name="applicationVersion">
    /// The application Version.
    /// </param>
    /// <param name="httpCgiPaths">
    /// The http Cgi Paths.
    /// </param>
    public ManifestAcapApplicationInfo(string appName, string appType, string packageName, string applicationId, string applicationVersion, string httpCgiPaths)
    {
        // The app name and the package name may be null. The other four values must not be.
        Parameter.RequiresNotNull(appType);
        Parameter.RequiresNotNull(applicationId);
        Parameter.RequiresNotNull(applicationVersion);
        Parameter.RequiresNotNull(httpCgiPaths);
        AppName = appName;
        AppType = appType;
        PackageName = packageName;
        ApplicationId = applicationId;
        HttpCgiPaths = httpCgiPaths;

        this.applicationVersion = applicationVersion;
    }

    /// <inheritdoc />
    public override Version ApplicationVersion
    {
        get
        {
            // A version string that cannot be parsed becomes 0.0 rather than throwing. The value
            // is parsed again on every read.
            if (!Version.TryParse(applicationVersion, out var version))
            {
                return new Version(0, 0);
            }

            return version;
        }
    }
}
