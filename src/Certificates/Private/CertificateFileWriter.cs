namespace CA.Core.Certificates.Private;

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO.Pem;

/// <summary>
/// This class is used instead of CertificateStore static helpers
/// to improve testability.
/// </summary>
public class CertificateFileWriter : ICertificateFileWriter
{
	/// <summary>
	/// Export fails when the certificate has no exportable private key; that error escapes
	/// unwrapped because it happens before the try. The PFX is protected by the empty password:
	/// Mono writes a PFX without a password that no reader can open.
	/// </summary>
	public void WritePfxWithPrivateKey(
		X509Certificate2 certificate,
		string destinationPath)
	{
		ArgumentNullException.ThrowIfNull(certificate, nameof(certificate));

		var pfxBytes = certificate.Export(X509ContentType.Pfx, string.Empty);
		try
		{
			System.IO.File.WriteAllBytes(destinationPath, pfxBytes);
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			throw new FileWritingException("Failed to write to " + destinationPath, destinationPath, e);
		}
	}

	public void WritePemCertificate(
		X509Certificate2 certificate,
		string path)
	{
		ArgumentNullException.ThrowIfNull(certificate, nameof(certificate));

		WritePemCertificate(new CertificateChain(certificate), path);
	}

	public void WritePemCertificate(
		CertificateChain certificateChain,
		string path)
	{
		ArgumentNullException.ThrowIfNull(certificateChain, nameof(certificateChain));

		// Certificates are written in AllCertificates order with no separator needed between
		// blocks.
		var pem = string.Join("", certificateChain.AllCertificates.Select(cert => cert.ToPemCertificate(Environment.NewLine)));

		try
		{
			System.IO.File.WriteAllText(path, pem);
		}
		catch (System.IO.IOException e)
		{
			throw new FileWritingException("Failed to write to " + path, path, e);
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			throw new FileWritingException("Failed to write to " + path, path, e);
		}
	}

	public void WritePemPrivateKey(
		X509Certificate2 certificate,
		string path)
	{
		ArgumentNullException.ThrowIfNull(certificate, nameof(certificate));

		// Only RSA keys are handled.
		var keyPair = DotNetUtilities.GetRsaKeyPair(certificate.GetRSAPrivateKey());

		// The key is written as unencrypted PKCS#8 PEM.
		PemObject pemObject = new Pkcs8Generator(keyPair.Private).Generate();

		try
		{
			using TextWriter writer = new StreamWriter(path);
			Org.BouncyCastle.OpenSsl.PemWriter pemWriter = new(writer);
			pemWriter.WriteObject(pemObject);
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			throw new FileWritingException("Failed to write to " + path, path, e);
		}
	}
}
