/*
 * Gets, creates for client validation, names, and removes from the store the remoting certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates;

public interface IRemotingCertificateService
{
    X509Certificate2 GetRemotingCertificate();
    string GetDefaultRemotingSubjectName();
    void RemoveRemotingCertificateFromCertificateStore();
    X509Certificate2 CreateRemotingCertificateForClientValidation();
}
