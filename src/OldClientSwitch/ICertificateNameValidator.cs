using System.Security.Cryptography.X509Certificates;

namespace CA.Core.OldClientSwitch;

/// <summary>
/// Checks a server certificate's subject alternative names (DNS names with leading wildcards, IP
/// addresses) against the address that was dialled.
/// </summary>
public interface ICertificateNameValidator
{
    bool Validate(X509Certificate certificate, string targetAddress);
}
