/*
 * Builds certificates from raw bytes and decides whether a certificate is an intermediate CA. It
 * does so from its issuer and basic constraints extension.
 */
namespace CA.Core.Certificates;

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

public static class CertificateTools
{
	/// <summary>
	/// Only a CryptographicException is caught, giving null plus its text. Other exceptions from
	/// factoryFunc propagate.
	/// </summary>
	public static X509Certificate2? CreateCertificateOrNull(
		Func<byte[]> factoryFunc,
		out string errorDetails)
	{
		X509Certificate2? cert = null;
		errorDetails = string.Empty;
		try
		{
			cert = new X509Certificate2(factoryFunc.Invoke());
		}
		catch (CryptographicException e)
		{
			Log.Warn($"Failed to create X509 certificate object. {e}");
			errorDetails = e.ToString();
		}

		return cert;
	}

	public static bool IsIntermediateCA(X509Certificate2 certificate)
	{
		ArgumentNullException.ThrowIfNull(certificate, nameof(certificate));

		// A certificate whose subject equals its issuer is treated as a root, never as an
		// intermediate.
		if (certificate.Subject == certificate.Issuer)
		{
			return false;
		}

		foreach (var extension in certificate.Extensions)
		{
			if (extension is X509BasicConstraintsExtension basicConstraintsExtension)
			{
				// The first basic constraints extension decides the result. A certificate with
				// none returns false.
				return basicConstraintsExtension.CertificateAuthority;
			}
		}

		return false;
	}
}
