/*
 * Decides whether a component's content can be installed. It checks that the archive, signature
 * and leaf certificate are present, that the leaf certificate builds an acceptable chain, and that
 * the signature matches a SHA-256 hash of the component's inner stream. ValidateComponentContent
 * drives the flow: ValidateContentExists, then ValidateCertAndSignature, which calls
 * IsTrustedCertificate and then HasExpectedSignature. A development feature toggle relaxes chain
 * acceptance when no intermediate certificate is supplied. Chain details go to the debug log and,
 * on failure, into the returned error text, and non-fatal exceptions become an Unknown failure
 * instead of propagating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using CA.Core.Components.Security.Validation;
using CA.Core.FeatureToggling;
using Org.BouncyCastle.Security;

namespace CA.Core.Components.Security.Private
{
    [SingleInstance]
    internal class ComponentSignatureService : IComponentSignatureService
    {
        /// <summary>
        /// Compared against the leaf certificate's subject with attribute order ignored; a mismatch
        /// only adds a warning and never fails validation on its own.
        /// </summary>
        private const string TrustedTelvonexPublisher = "CN=Example Publisher Ltd, O=Example Publisher Ltd, L=Sampleton, C=SE";
        private const string HashAlgorithmName = "SHA256";
        /// <summary>
        /// Object identifier for SHA-256, resolved once from the algorithm name and passed to
        /// VerifyHash so it knows which hash the signature was made over.
        /// </summary>
        private readonly string hashAlgorithmOid = CryptoConfig.MapNameToOID(HashAlgorithmName);
        private readonly IDevelopmentFeatures developmentFeatures;

        public ComponentSignatureService(IDevelopmentFeatures developmentFeatures)
        {
            this.developmentFeatures = developmentFeatures;
        }

        public IContentValidation ValidateComponentContent(IComponentContent componentContent)
        {
            // Runs the cheap presence checks first, before any certificate is parsed. A null
            // content object, a blank or nonexistent archive path, or a missing signature or leaf
            // certificate fails here with empty error details.
            var contentValidationReason = ValidateContentExists(componentContent); 
            if (contentValidationReason != ContentValidationFailureReason.None)
            {
                return new FailedContentValidation(contentValidationReason, string.Empty);
            }

            // Any non-fatal exception from certificate parsing, chain building or stream reading
            // becomes an Unknown failure carrying the full exception text.
            try
            {
                return ValidateCertAndSignature(componentContent);
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Warn($"Failed to verify component: {exception}");
                return new FailedContentValidation(ContentValidationFailureReason.Unknown, exception.ToString());
            }
        }

        /// <summary>
        /// Returns success with warnings, or failure with InvalidChain and the collected chain
        /// diagnostics. The subject check and leftover chain errors only add warnings. The decision
        /// comes from the acceptance function of GetCertificateValidationOptions, applied to the
        /// Build result and the per-element statuses.
        /// </summary>
        public CertificateValidationResult IsTrustedCertificate(
            X509Certificate2 leafCertificate,
            X509Certificate2 intermediateCertificate)
        {
            var warnings = CertificateValidationWarnings.None;
            var (acceptedChainStatusErrors, isChainAccepted) = GetCertificateValidationOptions(intermediateCertificate);

            LogCertificateDetails(leafCertificate);
            if (!AreEqualSubjectNames(leafCertificate.Subject, TrustedTelvonexPublisher))
            {
                warnings |= CertificateValidationWarnings.NotSignedByTelvonex;
            }

            // Collects the same diagnostics that go to the debug log; its text is used only in the
            // failure result.
            var errorDetailsBuilder = new StringBuilder();
            using (var certificateChain = new X509Chain())
            {
                // Revocation is not checked, and IgnoreNotTimeValid keeps an expired or
                // not-yet-valid certificate from making Build return false on that ground.
                certificateChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                certificateChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                // An intermediate shipped with the component is offered as an extra store, so
                // Build can link the leaf towards its root without that certificate being
                // installed on the machine.
                if (intermediateCertificate != null)
                {
                    certificateChain.ChainPolicy.ExtraStore.Add(intermediateCertificate);
                }

                var chainIsValid = certificateChain.Build(leafCertificate);
                LogChainStatusDetails(certificateChain, leafCertificate, errorDetailsBuilder);

                // Starts true and is cleared by any element whose status list has an entry
                // differing from the accepted status; elements with an empty status list are
                // skipped.
                var chainElementsHaveOkStatus = true;
                foreach (var element in certificateChain.ChainElements)
                {
                    LogCertificateChainElementDetails(element);
                    if (element.ChainElementStatus.Length != 0)
                    {
                        // Compares the whole flags value, so a status combining the accepted flag
                        // with another flag counts as unacceptable. In default mode, an element
                        // whose only status is NotTimeValid stays acceptable, while one reporting
                        // UntrustedRoot clears the flag.
                        if (element.ChainElementStatus.Any(elementStatus =>
                            elementStatus.Status != acceptedChainStatusErrors))
                        {
                            chainElementsHaveOkStatus = false;
                        }

                        // Every element with any status entries is described in the error details,
                        // even when its statuses were tolerated.
                        LogCertificateChainElementError(element, errorDetailsBuilder);
                    }
                }

                // Example in default mode: Build returns true and the only element status is
                // NotTimeValid, so both inputs are true and the certificate is accepted. The
                // checks below then find that non-NoError status and add the InvalidChain warning.
                if (isChainAccepted(chainIsValid, chainElementsHaveOkStatus))
                {
                    // Here every status other than NoError counts, so an accepted chain that still
                    // carried tolerated statuses succeeds with an InvalidChain warning.
                    var chainHasErrors = certificateChain.ChainStatus
                        .Any(chainStatus => chainStatus.Status != X509ChainStatusFlags.NoError);
                    var chainElementsHaveErrors = certificateChain.ChainElements
                        .Cast<X509ChainElement>()
                        .Any(chainElement => chainElement.ChainElementStatus
                            .Any(elementStatus => elementStatus.Status != X509ChainStatusFlags.NoError));

                    if (chainHasErrors || chainElementsHaveErrors)
                    {
                        warnings |= CertificateValidationWarnings.InvalidChain;
                    }

                    return CertificateValidationResult.Success(warnings);
                }
            }

            Log.Debug("Component certificate or signature is not valid.");
            return CertificateValidationResult.Fail(ContentValidationFailureReason.InvalidChain, errorDetailsBuilder.ToString());
        }

        /// <summary>
        /// Converts the BouncyCastle RSA key into .NET RSA parameters, then checks the signature
        /// against a SHA-256 hash of the stream, read from its current position to the end.
        /// </summary>
        public bool HasExpectedSignature(
            byte[] expectedSignature,
            Stream contentToVerify,
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKey)
        {
            var rsaCryptoServiceProvider = new RSACryptoServiceProvider();
            rsaCryptoServiceProvider.ImportParameters(DotNetUtilities.ToRSAParameters(publicKey));
            return VerifyData(rsaCryptoServiceProvider, contentToVerify, expectedSignature);
        }

        /// <summary>
        /// Parses the raw certificate bytes, checks trust, takes the leaf's RSA public key through
        /// BouncyCastle and verifies the signature over the inner zip stream. Both certificates are
        /// disposed on every path; a null intermediate is allowed by the using statement. Warnings
        /// from the trust check carry over into the successful result.
        /// </summary>
        private IContentValidation ValidateCertAndSignature(IComponentContent componentContent)
        {
            using (var leafCert = new X509Certificate2(componentContent.LeafCertificate))
            using (var intermedCert = componentContent.IntermediateCertificate == null
                ? null
                : new X509Certificate2(componentContent.IntermediateCertificate))
            {
                var certValidationResult = IsTrustedCertificate(leafCert, intermedCert);
                if (!certValidationResult.IsSuccessful)
                {
                    Log.Info("Component certificate is not trusted!");
                    return new FailedContentValidation(certValidationResult.Reason, certValidationResult.ErrorDetails);
                }

                // A leaf whose public key is not RSA fails here with MissingPublicKey instead of
                // reaching the signature check.
                if (!(DotNetUtilities
                    .FromX509Certificate(leafCert)
                    .GetPublicKey() is Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKey))
                {
                    var error = "Component certificate has no valid public RSA key";
                    Log.Info(error);
                    return new FailedContentValidation(ContentValidationFailureReason.MissingPublicKey, error);
                }

                // The content's stream is opened only after the certificate checks pass, and it is
                // disposed once the hash is computed.
                using (var zipFileStream = componentContent.CreateComponentZipFileStream())
                {
                    var signatureValidationResult =
                        HasExpectedSignature(componentContent.Signature, zipFileStream, publicKey);

                    return signatureValidationResult
                        ? new SuccessfulContentValidation(certValidationResult.Warnings)
                        : new FailedContentValidation(
                            ContentValidationFailureReason.SignatureVerificationFailed,
                            "The data signature hash could not be verified.");
                }
            }
        }

        /// <summary>
        /// Checks run in this order, so content missing several parts reports only the first:
        /// archive, then signature, then leaf certificate. Content from the zip factory's legacy
        /// unsigned branch has a null signature, so it stops at MissingSignature once the archive
        /// check passes.
        /// </summary>
        private static ContentValidationFailureReason ValidateContentExists(IComponentContent content)
        {
            if (string.IsNullOrWhiteSpace(content?.ArchivePath) || !File.Exists(content.ArchivePath))
            {
                return ContentValidationFailureReason.MissingComponentZipFile;
            }

            if (content.Signature == null)
            {
                return ContentValidationFailureReason.MissingSignature;
            }

            if (content.LeafCertificate == null)
            {
                return ContentValidationFailureReason.MissingCertificate;
            }

            return ContentValidationFailureReason.None;
        }

        /// <summary>
        /// Returns the element status that is tolerated and the function that combines the Build
        /// result with the element check. With the partial-validation feature on and no
        /// intermediate certificate, either input being true is enough, but no element status is
        /// tolerated. Otherwise both inputs must be true, and NotTimeValid is tolerated.
        /// </summary>
        private (X509ChainStatusFlags, Func<bool, bool, bool>) GetCertificateValidationOptions(
            X509Certificate2 intermediateCertificate)
        {
            if (developmentFeatures.AllowComponentInstallationWithPartialValidation &&
                intermediateCertificate == null)
            {
                return (X509ChainStatusFlags.NoError, (chainIsValid, chainElementsHaveOkStatus) =>
                    chainIsValid || chainElementsHaveOkStatus);
            }

            return (X509ChainStatusFlags.NotTimeValid, (chainIsValid, chainElementsHaveOkStatus) =>
                chainIsValid && chainElementsHaveOkStatus);
        }

        /// <summary>
        /// Describes the leaf and the chain-level statuses, writing the text to the debug log and
        /// appending it to the error details returned on failure.
        /// </summary>
        private static void LogChainStatusDetails(
            X509Chain certificateChain,
            X509Certificate2 leafCertificate,
            StringBuilder errorDetailsBuilder)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Certificate: " + GetCommonName(leafCertificate.SubjectName.Name));
            sb.AppendLine("Certificate Thumbprint: " + leafCertificate.Thumbprint);
            sb.AppendLine("Certificate Issuer: " + GetCommonName(leafCertificate.Issuer));
            sb.AppendLine("Chain status length: " + certificateChain.ChainStatus.Length);
            foreach (var chainStatus in certificateChain.ChainStatus)
            {
                sb.AppendLine("Chain status: " + chainStatus.Status);
                sb.AppendLine("Chain status information: " + chainStatus.StatusInformation);
            }

            var errorDetailsString = sb.ToString();
            Log.Debug(errorDetailsString);
            errorDetailsBuilder.AppendLine(errorDetailsString);
        }

        private static void LogCertificateChainElementDetails(
            X509ChainElement element)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Element issuer name: " + element.Certificate.Issuer);
            sb.AppendLine("Element certificate valid until: " + element.Certificate.NotAfter);
            sb.AppendLine("Element information: " + element.Information);
            sb.AppendLine("Element error status length: " + element.ChainElementStatus.Length);
            Log.Debug(sb.ToString());
        }

        /// <summary>
        /// Per-element counterpart of the chain description; it is called only for elements that
        /// have status entries.
        /// </summary>
        private static void LogCertificateChainElementError(
            X509ChainElement element,
            StringBuilder errorDetailsBuilder)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Element Certificate: " + GetCommonName(element.Certificate.SubjectName.Name));
            sb.AppendLine("Element Certificate Thumbprint: " + element.Certificate.Thumbprint);
            sb.AppendLine("Element Certificate Issuer: " + GetCommonName(element.Certificate.Issuer));
            sb.AppendLine("Element status length: " + element.ChainElementStatus.Length);
            foreach (var elementStatus in element.ChainElementStatus)
            {
                sb.AppendLine("Element status: " + elementStatus.Status);
                sb.AppendLine("Element status information: " + elementStatus.StatusInformation);
            }

            var errorDetailsString = sb.ToString();
            Log.Debug(errorDetailsString);
            errorDetailsBuilder.AppendLine(errorDetailsString);
        }

        private static void LogCertificateDetails(X509Certificate2 certificate)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Publisher Information : " + certificate.SubjectName.Name);
            sb.AppendLine("Valid From: " + certificate.GetEffectiveDateString());
            sb.AppendLine("Valid To: " + certificate.GetExpirationDateString());
            sb.AppendLine("Issued By: " + certificate.Issuer);
            Log.Debug(sb.ToString());
        }

        private bool VerifyData(
            RSACryptoServiceProvider rsaCryptoServiceProvider,
            Stream stream,
            byte[] signature)
        {
            var hashValue = HashAlgorithm.Create(HashAlgorithmName).ComputeHash(stream);
            return rsaCryptoServiceProvider.VerifyHash(hashValue, hashAlgorithmOid, signature);
        }

        /// <summary>
        /// Returns the value of the first CN attribute, or null when there is none, since
        /// FirstOrDefault then yields a default tuple. For "CN=A, O=B" the result is "A".
        /// </summary>
        private static string GetCommonName(string subjectName) =>
            GetAttributesFromSubjectName(subjectName).FirstOrDefault(item => item.key == "CN").value;

        /// <summary>
        /// Compares subject names ignoring attribute order: "O=B, CN=A" and "CN=A, O=B" both become
        /// "CN=A, O=B" and match. Two nulls are equal, and a null never equals a string.
        /// </summary>
        private static bool AreEqualSubjectNames(string subjectName1, string subjectName2)
        {
            if (subjectName1 == null || subjectName2 == null)
            {
                return subjectName1 == subjectName2;
            }

            return ToSortedSubjectName(subjectName1) == ToSortedSubjectName(subjectName2);

            string ToSortedSubjectName(string subjectName)
            {
                return string.Join(", ",
                    GetAttributesFromSubjectName(subjectName)
                        .OrderBy(keyAndValueTuple => keyAndValueTuple.key)
                        .Select(keyAndValueTuple => $"{keyAndValueTuple.key}={keyAndValueTuple.value}"));
            }
        }

        /// <summary>
        /// Splits on every comma and then on every equals sign, trimming each part, so a value
        /// containing a comma becomes separate items. A piece without '=' yields the same text as
        /// key and value. With several '=' signs, the key is the first part and the value the last.
        /// </summary>
        private static IEnumerable<(string key, string value)> GetAttributesFromSubjectName(string subjectName)
        {
            return subjectName
                .Split(',')
                .Select(keyAndValueString => keyAndValueString.Split('='))
                .Select(keyAndValueArray => (keyAndValueArray.First().Trim(), keyAndValueArray.Last().Trim()));
        }
    }
}
