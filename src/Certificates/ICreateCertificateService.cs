/*
 * Builds pre-install certificates from one file or from a cancellable list of files.
 */
using System.Collections.Generic;
using System.Threading;

namespace CA.Core.Certificates;

public interface ICreateCertificateService
{
    PreInstallCertificate CreateCertificate(CertificateToBeInstalled file);
    IList<PreInstallCertificate> CreateCertificates(IReadOnlyList<CertificateToBeInstalled> fileList, CancellationToken ct);
}
