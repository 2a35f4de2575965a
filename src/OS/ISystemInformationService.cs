namespace CA.Core.OS;

/// <summary>
/// Facts about this computer and the user the service runs as.
/// </summary>
public interface ISystemInformationService
{
    /// <summary>
    /// Gets a value that determines whether this computer is part of a domain.
    /// </summary>
    bool IsPartOfDomain { get; }

    /// <summary>
    /// Gets the network domain name of the current user.
    /// </summary>
    string UserDomainName { get; }

    /// <summary>
    /// Gets the name of this computer.
    /// </summary>
    string MachineName { get; }

    /// <summary>
    /// Gets the name of the user the service runs as.
    /// </summary>
    string ServiceUserName { get; }

    /// <summary>
    /// Gets a value that determines whether the service user belongs to a domain rather than to this computer.
    /// </summary>
    bool IsServiceUserPartOfDomain { get; }
}
