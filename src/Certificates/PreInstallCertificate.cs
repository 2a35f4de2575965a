/*
 * Describes a certificate file before installation. Its path, type and password are fixed at
 * construction, while Status and the loaded Certificate, which may be null, can be updated later.
 */
namespace CA.Core.Certificates;

using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;

public class PreInstallCertificate
{
	public PreInstallCertificate(string filePath, PreInstallCertificateStatus status, CertificateType certificateType, string password, [CanBeNull] X509Certificate2 certificate = null)
	{
		FilePath = filePath;
		Certificate = certificate;
		Status = status;
		Password = password;
		CertificateType = certificateType;
	}

	public string FilePath { get; }
	public PreInstallCertificateStatus Status { get; set; }
	public X509Certificate2 Certificate { get; set; } = null;
	public CertificateType CertificateType { get; }
	public string Password { get; }
}
