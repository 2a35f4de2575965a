using System;

namespace CA.Core.Acap;

/// <summary>
/// The acap application info.
/// </summary>
public abstract class AcapApplicationInfo
{
    /// <summary>
    /// Gets the acap's application application version number.
    /// </summary>
    public abstract Version ApplicationVersion { get; }

    /// <summary>
    /// Gets the acap application name.
    /// </summary>
    public string AppName { get; protected set; }

    /// <summary>
    /// Gets the acap application type.
    /// </summary>
    public string AppType { get; protected set; }

    /// <summary>
    /// Gets the acap package name.
    /// </summary>
    public string PackageName { get; protected set; }

    /// <summary>
    /// Gets the acap application id.
    /// </summary>
    public string ApplicationId { get; protected set; }

    /// <summary>
    /// Gets the acap application http cgi paths.
    /// </summary>
    public string HttpCgiPaths { get; protected set; }
}
