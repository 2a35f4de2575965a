using System;
using System.Diagnostics.CodeAnalysis;

namespace CA.Core.Components.Security.Validation
{
    /// <summary>
    /// Represents a component content.
    /// </summary>
    public class ComponentContent : IComponentContent
    {
        /// <summary>
        /// The opener is stored and called on demand, so each call to CreateComponentZipFileStream
        /// opens a fresh stream that the caller must dispose.
        /// </summary>
        [NotNull]
        private readonly Func<ZipFileStream> componentZipFileStreamFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentContent"/> class.
        /// </summary>
        /// <param name="componentSourcePath">The component ZIP file path.</param>
        /// <param name="componentZipFileStreamFunc">A function that opens the ZIP file.</param>
        /// <param name="signature">The optional content of the <c>signature.sig</c> file.</param>
        /// <param name="leafCertificate">The optional content the <c>certificate.crt</c> file.</param>
        /// <param name="intermediateCertificate">The optional content of the <c>intermediate.crt</c> file.</param>
        /// <param name="rootCertificate">The optional content of the <c>root.crt</c> file.</param>
        public ComponentContent(
            [NotNull] string componentSourcePath,
            [NotNull] Func<ZipFileStream> componentZipFileStreamFunc,
            byte[] signature,
            byte[] leafCertificate,
            byte[] intermediateCertificate,
            byte[] rootCertificate)
        {
            this.ArchivePath = componentSourcePath;
            this.componentZipFileStreamFunc = componentZipFileStreamFunc;

            // The certificate arrays may be null when the partial-validation toggle allowed them
            // to be missing.
            this.Signature = signature;
            this.LeafCertificate = leafCertificate;
            this.IntermediateCertificate = intermediateCertificate;
            this.RootCertificate = rootCertificate;
        }

        /// <inheritdoc />
        public string ArchivePath { get; }

        /// <inheritdoc />
        public byte[] Signature { get; }

        /// <inheritdoc />
        public byte[] LeafCertificate { get; }

        /// <inheritdoc />
        public byte[] IntermediateCertificate { get; }

        /// <inheritdoc />
        public byte[] RootCertificate { get; }

        /// <inheritdoc />
        public ZipFileStream CreateComponentZipFileStream()
        {
            // Any exception from opening the file surfaces here, not when the content is
            // constructed.
            return this.componentZipFileStreamFunc.Invoke();
        }
    }
}
