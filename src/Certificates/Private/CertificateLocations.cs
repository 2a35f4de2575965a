/*
 * Builds fixed paths for the server's certificate files. All of them sit inside a certs folder
 * under the unversioned server application path, which is read once from ILocations at
 * construction.
 */
using System.IO;
using Telvonex.Core.DependencyInjection;
using CA.Core.ApplicationSettings;

namespace CA.Core.Certificates.Private
{
    [SingleInstance]
    internal class CertificateLocations : ICertificateLocations
    {
        private readonly string unversionedServerApplicationPath;

        public CertificateLocations(ILocations locations)
        {
            unversionedServerApplicationPath = locations.UnversionedServerApplicationPath;
        }

        /// <summary>
        /// Each path below is recomputed on every read but never changes, because the base path is
        /// captured once.
        /// </summary>
        public string CertificateFolder => Path.Combine(unversionedServerApplicationPath, "certs");

        public string CertificateAuthorityFile => Path.Combine(CertificateFolder, "ca.cert.pem");

        public string ServerCertificateFile => Path.Combine(CertificateFolder, "server.crt");

        public string ServerCertificateKey => Path.Combine(CertificateFolder, "server.key.pem");

        public string LicenseSystemPayloadSigningCertificateFile => Path.Combine(CertificateFolder, "apicert");
    }
}
