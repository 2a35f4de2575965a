/*
 * Formats a certificate's raw DER bytes as PEM text. The output has a header line, a Base64 body
 * wrapped at 64 characters, and a footer line. Every line, including the last, ends with the given
 * separator.
 */
namespace CA.Core.Certificates;

using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public static class X509Certificate2Extensions
{
	public static string ToPemCertificate(
		this X509Certificate2 certificate,
		string lineSeparator)
	{
		var pem = new StringBuilder();

		pem.Append(string.Format(CultureInfo.InvariantCulture, "-----BEGIN CERTIFICATE-----{0}", lineSeparator));

		// With .NET 5, we can't export certificates or they don't contain the private key. A fresh object is needed
		// Source: https://github.com/dotnet/runtime/issues/23635#issuecomment-459047028
		using (var cert = new X509Certificate2(certificate.RawData))
		{
			char[] base64Characters = System.Convert.ToBase64String(cert.RawData).ToCharArray();
			for (int i = 0; i < base64Characters.Length; i++)
			{
				// A separator goes before every 64th character except the first. For example, 130
				// Base64 characters give lines of 64, 64 and 2.
				if ((i % 64) == 0 && i > 0)
				{
					pem.Append(lineSeparator);
				}

				pem.Append(base64Characters[i]);
			}
		}

		// Closes the last body line, even when it is exactly 64 characters long.
		pem.Append(lineSeparator);
		pem.Append(
			string.Format(
				CultureInfo.InvariantCulture,
				"-----END CERTIFICATE-----{0}",
				lineSeparator));
		return pem.ToString();
	}
}
