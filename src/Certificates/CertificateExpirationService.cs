/*
 * Classifies a certificate by its NotAfter time against the local clock: already past is Expired,
 * within the next seven days is AboutToExpire, otherwise Ok.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates
{
	public enum CertificateExpirationStatus
	{
		Ok,
		AboutToExpire,
		Expired		
	}

	public static class CertificateExpirationService
	{
		private const double WarningDays = 7;


		public static CertificateExpirationStatus GetExpirationStatus(X509Certificate2 certificate)
		{
			if (IsAboutToExpire(certificate))
			{
				return CertificateExpirationStatus.AboutToExpire;
			}

			if (IsExpired(certificate))
			{
				return CertificateExpirationStatus.Expired;
			}

			return CertificateExpirationStatus.Ok;
		}

		private static bool IsAboutToExpire(X509Certificate2 certificate)
		{
			// A certificate ending in three days is true here. Excluding expired ones means
			// GetExpirationStatus can test this first without swallowing Expired.
			return certificate.NotAfter.CompareTo(DateTime.Now.AddDays(WarningDays)) < 0 && IsExpired(certificate) == false;
		}

		private static bool IsExpired(X509Certificate2 certificate)
		{
			return certificate.NotAfter.CompareTo(DateTime.Now) < 0;
		}
	}
}
