/*
 * Abstracts a certificate store. The Try methods report failure through a bool and an errorDetails
 * out string. Lookups marked CanBeNull return null when nothing matches. Adding and removing work
 * either on single certificates or on whole chains and thumbprint lists.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;

namespace CA.Core.Certificates
{
    public interface ICertificateStore
    {
        bool TryAddCertificateAuthority(X509Certificate2 certificate, out string errorDetails);
        /// <summary>
        /// certificateToPreserve is optional and defaults to null.
        /// </summary>
        bool TryRemoveCertificateAuthorities(out string errorDetails, 
            X509Certificate2 certificateToPreserve = null);
        X509Certificate2 FindTrustedRootForCertificate(string certificateThumbprint);
        bool TryRemoveCertificate(StoreName storeName, X509Certificate2 certificate);

        [CanBeNull]
        X509Certificate2 GetPublicCertificateByThumbprintOrDefault(StoreName storeName, string thumbprint);
        [CanBeNull] X509Certificate2 GetCertificateBySubjectNameOrDefault(StoreName storeName, string subjectName);
        void AddCertificates(CertificateChain certificateChain);
        void RemoveCertificates(StoreName storeName, IReadOnlyList<string> thumbprints);
    }
}
