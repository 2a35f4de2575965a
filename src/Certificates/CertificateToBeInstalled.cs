/*
 * Immutable holder for a certificate file's path, raw bytes, type and password. The password
 * defaults to an empty string.
 */
namespace CA.Core.Certificates;

public class CertificateToBeInstalled
{
	public CertificateToBeInstalled(string certFilePath, byte[] rawFile, CertificateType certificateType, string password = "")
	{
		CertFilePath = certFilePath;
		RawFile = rawFile;
		CertificateType = certificateType;
		Password = password;
	}

	public string CertFilePath { get; }
	public byte[] RawFile { get; }
	public CertificateType CertificateType { get; }
	public string Password { get; }
}
