/*
 * Adds, finds and removes certificates in the LocalMachine Windows stores. Each method asks the
 * injected provider for a store wrapper, opens it, and disposes it before returning. An
 * intermediate CA is written to the CertificateAuthority store only when a Root certificate with
 * its issuer's subject name exists; any other CA goes to Root. A certificate chain is installed
 * with the leaf in My and the intermediates in CertificateAuthority, skipping thumbprints already
 * present. The Try methods turn non-fatal exceptions into false and a warning, while the other
 * methods let exceptions propagate.
 */
namespace CA.Core.Certificates;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

internal class CertificateStore : ICertificateStore
{
	/// <summary>
	/// Called once per operation with the store name and location. The calling method owns the
	/// returned wrapper and must dispose it.
	/// </summary>
	private readonly Func<StoreName, StoreLocation, IX509StoreWrapper> certificateStoreProvider;
	private readonly string subjectDistinguishedName;

	public CertificateStore(Func<StoreName, StoreLocation, IX509StoreWrapper> certificateStoreProvider)
	{
		this.certificateStoreProvider = certificateStoreProvider;
		// Fixed distinguished name used as the search key when removing certificate authorities
		// from Root.
		subjectDistinguishedName = CertificateAuthorityConstants.SubjectName;
	}

	/// <summary>
	/// Returns true once Add succeeds, leaving errorDetails empty. On failure errorDetails holds
	/// either the missing-root message or the exception text.
	/// </summary>
	public bool TryAddCertificateAuthority(X509Certificate2 certificate, out string errorDetails)
	{
		errorDetails = string.Empty;

		try
		{
			if (CertificateTools.IsIntermediateCA(certificate))
			{
				var issuer = certificate.IssuerName;
				// The issuer check runs before the CA store is opened, so a missing root means
				// nothing is written.
				if (!IsRootCAInstalledInStore(issuer, out errorDetails))
				{
					Log.Warn($"Failed to add intermediate certificate authority {certificate.SubjectName.Name} to the Windows Intermediate Certification Authorities. {errorDetails}");
					return false;
				}

				using var storeCa = certificateStoreProvider(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
				storeCa.Open(OpenFlags.ReadWrite);
				storeCa.Add(certificate);

				Log.Debug($"Installed certificate authority {certificate.SubjectName.Name} in the Windows Intermediate Certification Authorities store.");
				return true;
			}

			// Self-signed certificates and those without a CA basic constraint end up here, in
			// Trusted Root.
			using var storeRoot = certificateStoreProvider(StoreName.Root, StoreLocation.LocalMachine);
			storeRoot.Open(OpenFlags.ReadWrite);
			storeRoot.Add(certificate);

			Log.Debug($"Installed certificate authority {certificate.SubjectName.Name} in the Windows Trusted Root Certification Authorities store.");
			return true;
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			// The intermediate check is evaluated again only to name the store in the message.
			Log.Warn($"Failed to install certificate authority {certificate.SubjectName.Name} in the Windows {(CertificateTools.IsIntermediateCA(certificate) ? "Intermediate" : "Root")} Certification Authorities store. {e}");
			errorDetails = e.ToString();
			return false;
		}
	}

	public bool TryRemoveCertificateAuthorities(out string errorDetails, X509Certificate2? certificateToPreserve = null)
	{
		errorDetails = string.Empty;

		IX509StoreWrapper? storeRoot = null;
		try
		{
			storeRoot = certificateStoreProvider(StoreName.Root, StoreLocation.LocalMachine);
			storeRoot.Open(OpenFlags.ReadWrite);

			// validOnly is false, so expired or untrusted matches are removed too.
			var certsRelatedToDistinguishedName = storeRoot.Certificates.Find(
				X509FindType.FindBySubjectDistinguishedName,
				subjectDistinguishedName,
				false);

			// certificateToPreserve is only excluded when the collection's equality check finds it
			// among the matches.
			if (certificateToPreserve != null && certsRelatedToDistinguishedName.Contains(certificateToPreserve))
			{
				Log.Debug($"Excluding certificate {certificateToPreserve.SubjectName}, thumbprint {certificateToPreserve.Thumbprint}");
				certsRelatedToDistinguishedName.Remove(certificateToPreserve);
			}

			storeRoot.RemoveRange(certsRelatedToDistinguishedName);

			// The logged count is taken after the preserved certificate is dropped. Zero matches
			// still returns true.
			Log.Debug($"Removed {certsRelatedToDistinguishedName.Count} certificate authorities with the name {subjectDistinguishedName} from the Windows Trusted Root Certification Authorities store.");
			return true;
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			Log.Warn($"Failed to remove certificate authorities with name {subjectDistinguishedName} from the Windows Trusted Root Certification Authorities store. {e}");
			errorDetails = e.ToString();
			return false;
		}
		finally
		{
			storeRoot?.Dispose();
		}
	}

	/// <summary>
	/// Returns the last element of the chain built for the My certificate with this thumbprint. It
	/// returns null when the thumbprint is not found or the chain cannot be built. Exceptions are
	/// not caught here.
	/// </summary>
	public X509Certificate2? FindTrustedRootForCertificate(string certificateThumbprint)
	{
		IX509StoreWrapper? storeMy = null;
		X509Certificate2? findResult = null;
		X509Chain? chain = null;
		try
		{
			storeMy = certificateStoreProvider(StoreName.My, StoreLocation.LocalMachine);
			storeMy.Open(OpenFlags.ReadOnly);
			findResult = storeMy.Certificates
				.Find(X509FindType.FindByThumbprint, certificateThumbprint, false)
				.OfType<X509Certificate2>()
				.FirstOrDefault(); // Only a single cert will be found, either found or not.

			if (findResult == null)
			{
				Log.Warn($"Certificate not found in the store. Thumbprint: '{certificateThumbprint}'");
				return null;
			}

			chain = new X509Chain();
			// Revocation is not checked, so Build does not depend on reaching revocation sources.
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			if (!chain.Build(findResult))
			{
				// Cannot verify the chain, return null. Handle it in the calling function.
				return null;
			}

			// ^1 is the last chain element, the top of the built chain.
			return chain.ChainElements[^1].Certificate;
		}
		finally
		{
			// Runs on every path, including early null returns and exceptions.
			findResult?.Dispose();
			chain?.Dispose();
			storeMy?.Dispose();
		}
	}

	public bool TryRemoveCertificate(StoreName storeName, X509Certificate2 certificate)
	{
		IX509StoreWrapper? store = null;

		try
		{
			store = certificateStoreProvider(storeName, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			store.Remove(certificate);
			return true;
		}
		catch (Exception e) when (e.IsNotFatal())
		{
			Log.Warn($"Failed to remove certificate {certificate.Thumbprint}: {e}");
			return false;
		}
		finally
		{
			store?.Dispose();
		}
	}

	/// <summary>
	/// Thumbprints are compared by exact string equality, so the argument must match the Thumbprint
	/// property's casing.
	/// </summary>
	public X509Certificate2? GetPublicCertificateByThumbprintOrDefault(StoreName storeName, string thumbprint)
	{
		using var store = certificateStoreProvider(storeName, StoreLocation.LocalMachine);
		store.Open(OpenFlags.ReadOnly);

		var certificate = store.Certificates.OfType<X509Certificate2>()
			.FirstOrDefault(storedCertificate => storedCertificate.Thumbprint == thumbprint);

		if (certificate == null)
		{
			return null;
		}

		// The match is rebuilt from its exported DER bytes, so the returned object carries only
		// the public certificate.
		return new X509Certificate2(certificate.Export(X509ContentType.Cert));
	}

	public X509Certificate2? GetCertificateBySubjectNameOrDefault(StoreName storeName, string subjectName)
	{
		using var store = certificateStoreProvider(storeName, StoreLocation.LocalMachine);
		store.Open(OpenFlags.ReadOnly);

		// Returns the first certificate whose SubjectName.Name equals subjectName exactly, or
		// null.
		return store.Certificates.OfType<X509Certificate2>()
			.FirstOrDefault(storedCertificate => storedCertificate.SubjectName.Name == subjectName);
	}

	/// <summary>
	/// The leaf is added before the intermediates, and each step opens its own store. Exceptions
	/// propagate.
	/// </summary>
	public void AddCertificates(CertificateChain certificateChain)
	{
		certificateChain.LogCertificateChain("Adding certificate to the certificate store");
		AddLeafCertificate(certificateChain.LeafCertificate);
		AddIntermediateCertificates(certificateChain.IntermediateCertificates);
	}

	public void RemoveCertificates(StoreName storeName, IReadOnlyList<string> thumbprints)
	{
		Log.Info($"Removing {thumbprints.Count} certificates from store {storeName}");

		using var store = certificateStoreProvider(storeName, StoreLocation.LocalMachine);
		store.Open(OpenFlags.ReadWrite);
		// The matches are collected first, so the loop removes a fixed set and the final count
		// reflects it.
		var toBeRemoved = store.Certificates.OfType<X509Certificate2>()
			.Where(storedCertificate => thumbprints.Contains(storedCertificate.Thumbprint))
			.ToList();

		foreach (var certificate in toBeRemoved)
		{
			store.Remove(certificate);
			Log.Info($"Removed certificate with thumbprint {certificate.Thumbprint} " +
			         $"and subject name {certificate.SubjectName} from the certificate store");
		}

		// This can be lower than thumbprints.Count when some are not in the store.
		Log.Info($"Removed {toBeRemoved.Count} certificates from the certificate store");
	}

	private void AddIntermediateCertificates(IReadOnlyList<X509Certificate2> intermediateCaCertificates)
	{
		// With an empty list, the CA store is never opened.
		if (intermediateCaCertificates.Count == 0)
		{
			return;
		}

		using var store = certificateStoreProvider(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
		store.Open(OpenFlags.ReadWrite);

		foreach (var certificate in intermediateCaCertificates)
		{
			// A thumbprint already in the store is skipped, so repeated calls add nothing twice.
			if (GetCertificateFromStoreOrDefault(certificate, store) != null)
			{
				continue;
			}

			store.Add(certificate);
			Log.Info($"Added intermediate certificate {certificate.Thumbprint} to the certificate store");
		}
	}

	private void AddLeafCertificate(X509Certificate2 certificate)
	{
		using var store = certificateStoreProvider(StoreName.My, StoreLocation.LocalMachine);
		store.Open(OpenFlags.ReadWrite);

		if (GetCertificateFromStoreOrDefault(certificate, store) != null)
		{
			return;
		}

		store.Add(certificate);
		Log.Info($"Added leaf certificate {certificate.Thumbprint} to the certificate store");
	}

	/// <summary>
	/// Linear scan by thumbprint. It returns null when the store has no match.
	/// </summary>
	[CanBeNull]
	private static X509Certificate2 GetCertificateFromStoreOrDefault(X509Certificate2 certificate, IX509StoreWrapper store) =>
		store.Certificates.OfType<X509Certificate2>()
			.FirstOrDefault(storedCertificate => certificate.Thumbprint == storedCertificate.Thumbprint);

	/// <summary>
	/// The wrapper is created before the name check so that both failure paths dispose it. An empty
	/// issuer name reports the same message as a missing root.
	/// </summary>
	private bool IsRootCAInstalledInStore(X500DistinguishedName issuer, out string errorDetails)
	{
		errorDetails = string.Empty;

		using var storeRootCAs = certificateStoreProvider(StoreName.Root, StoreLocation.LocalMachine);

		if (string.IsNullOrEmpty(issuer.Name))
		{
			errorDetails = "The root certificate is missing from the Trusted Root Certification Authorities";
			return false;
		}

		storeRootCAs.Open(OpenFlags.ReadOnly);
		var matchingRootCA = storeRootCAs.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, issuer.Name, false);

		if (matchingRootCA.Count == 0)
		{
			errorDetails = "The root certificate is missing from the Trusted Root Certification Authorities";
			return false;
		}

		return true;
	}
}
