/*
 * Turns raw certificate files into PreInstallCertificate results that carry a status and, on
 * success, a loaded certificate. Each non-empty input is re-created through a PFX round trip so
 * its key is exportable, then checked against its declared type using the CA extension. A
 * CryptographicException becomes a WrongPassword or InvalidFileFormat result, while any other
 * exception propagates. The batch method also honours cancellation and drops duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

namespace CA.Core.Certificates.Private
{
    [SingleInstance]
    public class CreateCertificateService : ICreateCertificateService
    {
        /// <summary>
        /// CryptographicException HResults are compared with this value to report WrongPassword
        /// instead of InvalidFileFormat.
        /// </summary>
        private const int WrongPasswordCode = -2147024810;
        /// <summary>
        /// Fixed password used only for the internal export and re-import in CreateX509Certificate.
        /// </summary>
        private const string CertificateDummyPassword = "telvonex";

        public PreInstallCertificate CreateCertificate(CertificateToBeInstalled file)
        {
            // Null or empty raw bytes are rejected before any parsing, so they never reach the
            // exception path.
            if (file.RawFile == null || file.RawFile.Length == 0)
            {
                return new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidFileFormat, file.CertificateType, file.Password, null);
            }

            try
            {
                var certificate = CreateX509Certificate(file);

                // A file declared as CA must carry the certificate authority extension; unlike the
                // batch method, a non-CA declaration is not checked for the extension here.
                if (file.CertificateType == CertificateType.CA &&
                    !CertificateCAService.HasCertificateAuthorityExtension(certificate))
                {
                    Log.Info("CA certificate without proper extension.");
                    return new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidCA, file.CertificateType, file.Password, null);
                }

                return new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.Ok, file.CertificateType, file.Password, certificate);
            }
            catch (CryptographicException e)
            {
                Log.Warn("Failed to create certificates: " + e.Message.Trim());

                return e.HResult.Equals(WrongPasswordCode) ?
                        new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.WrongPassword, file.CertificateType, file.Password, null) :
                        new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidFileFormat, file.CertificateType, file.Password, null);
            }
        }

        public IList<PreInstallCertificate> CreateCertificates(IReadOnlyList<CertificateToBeInstalled> fileList,
            CancellationToken ct)
        {
            var certificateResult = new List<PreInstallCertificate>();
            // Each input adds at most one result, in input order; only a duplicate adds none, so
            // the list can be shorter than fileList.
            foreach (var file in fileList)
            {
                PreInstallCertificate preInstallCertificate;

                // Cancellation is checked per file and does not stop the loop: once it is
                // requested, every remaining file is reported as Canceled without being parsed.
                if (ct.IsCancellationRequested)
                {
                    certificateResult.Add(new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.Canceled, file.CertificateType, file.Password, null));
                }
                else if (file.RawFile == null || file.RawFile.Length == 0)
                {
                    certificateResult.Add(new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidFileFormat, file.CertificateType, file.Password, null));
                }
                else
                {
                    try
                    {
                        var certificate = CreateX509Certificate(file);

                        // The reverse of the CA rule: a certificate that has the CA extension but
                        // was declared as another type becomes InvalidCS.
                        if (file.CertificateType != CertificateType.CA && CertificateCAService.HasCertificateAuthorityExtension(certificate))
                        {
                            Log.Info("CA certificate installed as CS.");
                            certificateResult.Add(new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidCS, file.CertificateType, file.Password, null));
                            continue;
                        }

                        preInstallCertificate =
                            new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.Ok, file.CertificateType, file.Password, certificate);

                        // A certificate equal to one already in the result list is skipped; for
                        // example, three files where the third repeats the first give two results.
                        if (certificateResult.Any(r => CertificateCompareService.AreEqual(r.Certificate, preInstallCertificate.Certificate)))
                        {
                            continue;
                        }
                    }
                    catch (CryptographicException e)
                    {
                        Log.Warn("Failed to create certificates: " + e.Message.Trim());

                            // Failed files are still added, with no certificate and with
                            // WrongPassword or InvalidFileFormat chosen by the HResult.
                            preInstallCertificate = 
                                e.HResult.Equals(WrongPasswordCode)
                                    ? new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.WrongPassword, file.CertificateType, file.Password, null)
                                    : new PreInstallCertificate(file.CertFilePath, PreInstallCertificateStatus.InvalidFileFormat, file.CertificateType, file.Password, null);
                    }

                    certificateResult.Add(preInstallCertificate);
                }
            }

            return certificateResult;
        }

        /// <summary>
        /// A certificate with a password has to be exported to get a private key. 
        /// The original pem files doesn't have a password as they are only to be used for the server, not clients/external export
        /// </summary>
        private static X509Certificate2 CreateX509Certificate(CertificateToBeInstalled fileDto)
        {
            // The file is loaded with its own password as exportable, exported to PFX under the
            // fixed password and loaded again; the first instance is disposed and the second is
            // returned.
            using (var cert = new X509Certificate2(fileDto.RawFile, fileDto.Password, X509KeyStorageFlags.Exportable))
                return new X509Certificate2(cert.Export(X509ContentType.Pfx, CertificateDummyPassword), CertificateDummyPassword, X509KeyStorageFlags.Exportable);
        }
    }
}
