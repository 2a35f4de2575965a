/*
 * Reads parts of a certificate's issuer or subject name as plain strings. The name is decoded in
 * reversed order with one "KEY=value" entry per line. The lines are then scanned for a "KEY="
 * marker. Display names prefer the common name, then the organisation, and otherwise return an
 * empty string.
 */
namespace CA.Core.Certificates;

using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

public static class CertificateStrings
{
	public static string GetDecodedIssuer(X509Certificate2 certificate)
	{
		return DecodeIssuerOrSubject(certificate.IssuerName);
	}

	public static string GetDecodedSubject(X509Certificate2 certificate)
	{
		return DecodeIssuerOrSubject(certificate.SubjectName);
	}

	public static string GetIssuerDisplayName(X509Certificate2 certificate)
	{
		return GetDisplayName(GetDecodedIssuer(certificate));
	}

	public static string GetSubjectDisplayName(X509Certificate2 certificate)
	{
		return GetDisplayName(GetDecodedSubject(certificate));
	}

	public static string? GetLocality(X509Certificate2 certificate)
	{
		return GetSubSection(GetDecodedSubject(certificate), "L");
	}

	public static string? GetEmailAddress(X509Certificate2 certificate)
	{
		return GetSubSection(GetDecodedSubject(certificate), "E");
	}

	public static string? GetOrganisation(X509Certificate2 certificate)
	{
		return GetSubSection(GetDecodedSubject(certificate), "O");
	}

	public static string? GetOrganisationalUnit(X509Certificate2 certificate)
	{
		return GetSubSection(GetDecodedSubject(certificate), "OU");
	}

	private static string DecodeIssuerOrSubject(X500DistinguishedName rawName)
	{
		// Reversed and UseNewLines give one attribute per line, which the splitting below relies
		// on.
		return rawName.Decode(X500DistinguishedNameFlags.Reversed | X500DistinguishedNameFlags.UseNewLines);
	}

	private static string? GetSubSection(string subject, string identifier)
	{
		string[] subjectSplit = SplitCertificateString(subject);
		string identifierWithEquals = identifier + "=";
		// Takes the first line containing the marker, strips the marker and trims the rest. For
		// example, "O=Example Ltd" with "O" yields "Example Ltd". It returns null when no line
		// matches.
		return subjectSplit.FirstOrDefault(s => s.Contains(identifierWithEquals, StringComparison.Ordinal))?.Replace(identifierWithEquals, string.Empty, StringComparison.Ordinal).Trim();
	}

	/// <summary>
	/// Returns CN if it is set. Else it will return O.
	/// </summary>
	/// <returns>CN or O or empty string</returns>
	private static string GetDisplayName(string subject)
	{
		string[] subjectSplit = SplitCertificateString(subject);
		var commonName = subjectSplit.FirstOrDefault(s => s.Contains("CN=", StringComparison.Ordinal))?.Replace("CN=", string.Empty, StringComparison.Ordinal).Trim();
		var organization = subjectSplit.FirstOrDefault(s => s.Contains("O=", StringComparison.Ordinal))?.Replace("O=", string.Empty, StringComparison.Ordinal).Trim();

		// A value that is empty or whitespace counts as missing and falls through to the next
		// choice.
		return !string.IsNullOrWhiteSpace(commonName)
			? commonName
			: !string.IsNullOrWhiteSpace(organization) ? organization : string.Empty;
	}

	private static string[] SplitCertificateString(string subject)
	{
		var newLineSeparators = new[] { Environment.NewLine };
		// Quotes are removed before splitting, so quoted values come back without them. Empty
		// lines are dropped.
		return subject.Replace("\"", string.Empty, StringComparison.Ordinal).Split(newLineSeparators, StringSplitOptions.RemoveEmptyEntries);
	}
}
