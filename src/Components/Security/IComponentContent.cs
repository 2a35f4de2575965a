/*
 * Exposes a component's archive path, signature bytes and leaf, intermediate and root certificate
 * bytes, and opens a zip stream over the component.
 */
namespace CA.Core.Components.Security
{
    public interface IComponentContent
    {
        string ArchivePath { get; }
        byte[] Signature { get; }
        byte[] LeafCertificate { get; }
        byte[] IntermediateCertificate { get; }
        byte[] RootCertificate { get; }
        
        /// <summary>
        /// Creates and returns a (component) <see cref="CA.Core.Components.Security.ZipFileStream"/>
        /// </summary>
        CA.Core.Components.Security.ZipFileStream CreateComponentZipFileStream();
    }
}
