/*
 * Reads a component archive from disk and builds the content object that signature validation
 * consumes. Create returns null for a missing file or for any non-fatal read error.
 * CreateComponentContent looks for signature.sig and certificate.crt. If either is absent, the
 * archive becomes legacy unsigned content whose stream is the whole archive. Otherwise plugin.zip
 * must be present; its stream is opened later from the archive path, and optional intermediate and
 * root certificates are read when available.
 */
using System;
using System.IO;
using System.IO.Compression;
using Telvonex.Core.Logging;
using CA.Core.Components.Security.Validation;
using CA.Core.FileSystem;

namespace CA.Core.Components.Security.Private
{
    internal class ComponentZipContentFactory : IComponentZipContentFactory
    {
        private readonly IFileUtilities fileUtilities;

        public ComponentZipContentFactory(
            IFileUtilities fileUtilities)
        {
            this.fileUtilities = fileUtilities;
        }

        /// <summary>
        /// Callers must treat null as no content, since both a missing path and a failed read
        /// return null instead of throwing.
        /// </summary>
        public IComponentContent Create(string componentRootPath)
        {
            if (!fileUtilities.Exists(componentRootPath))
            {
                Log.Warn("No component zip file found for path '{0}'", componentRootPath);
                return null;
            }

            try
            {
                return CreateComponentContent(componentRootPath);
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Warn($"An error occurred while reading the component file: {exception}");
                return null;
            }
        }

        private IComponentContent CreateComponentContent(
            string componentRootPath)
        {
            // Entry bytes are copied into memory while the archive is open. The content keeps only
            // the path and a stream factory, which reopens the file on each call after this
            // archive is disposed.
            using (var componentZipFile = fileUtilities.Open(componentRootPath, FileMode.Open, FileAccess.Read))
            {
                using var archive = new ZipArchive(componentZipFile);

                var signatureEntry = archive.GetEntry("signature.sig");
                var certificateEntry = archive.GetEntry("certificate.crt");

                // Checked before plugin.zip is required, so an archive lacking the signature or
                // certificate entry is accepted in legacy form even without plugin.zip.
                if (TryCreateLegacyUnsignedComponentZipContent(
                    componentRootPath,
                    signatureEntry,
                    certificateEntry,
                    out var componentContent))
                {
                    return componentContent;
                }

                if (archive.GetEntry("plugin.zip") == null)
                {
                    Log.Warn(
                        "Invalid component format, missing component file: plugin.zip");
                    return null;
                }

                // Unlike the optional certificates, these reads are not guarded, so a failure here
                // propagates to Create and yields null.
                var signature = ReadZipEntryBytes(signatureEntry);
                var leafCertificate = ReadZipEntryBytes(certificateEntry);
                // A missing or unreadable optional certificate leaves its byte array null and is
                // only logged.
                if (!TryReadZipEntryBytes(archive, "intermediate.crt",
                    out var intermedCert))
                {
                    Log.Debug(
                        "Component format without intermediate certificate file: intermediate.crt");
                }

                if (!TryReadZipEntryBytes(archive, "root.crt",
                    out var rootCert))
                {
                    Log.Debug(
                        "Component format without root certificate file: root.crt");
                }

                return new ComponentContent(
                    componentRootPath,
                    componentZipFileStreamFunc: () =>
                        ZipFileStream.OpenFileInArchive(componentRootPath, "plugin.zip"),
                    signature,
                    leafCertificate,
                    intermedCert,
                    rootCert);
            }
        }

        /// <summary>
        /// An archive missing one or both of the signature and certificate entries becomes content
        /// with a null signature and null certificates, which the signature service reports as
        /// MissingSignature once the archive check passes.
        /// </summary>
        private static bool TryCreateLegacyUnsignedComponentZipContent(
            string componentRootPath,
            ZipArchiveEntry signatureEntry,
            ZipArchiveEntry certificateEntry,
            out IComponentContent componentContent)
        {
            if (signatureEntry == null || certificateEntry == null)
            {
                Log.Debug(
                    "Component format without 'signature.sig' "
                    + "and/or 'certificate.crt'");
                componentContent = new ComponentContent(
                    componentRootPath,
                    componentZipFileStreamFunc: () => ZipFileStream.OpenArchive(componentRootPath),
                    null,
                    null,
                    null,
                    null);
                return true;
            }

            componentContent = null;
            return false;
        }

        /// <summary>
        /// An absent entry returns false quietly, while a read failure is logged as an error; in
        /// both cases the output stays null.
        /// </summary>
        private static bool TryReadZipEntryBytes(ZipArchive zipArchive, string filePath, out byte[] zipEntryBytes)
        {
            zipEntryBytes = null;

            try
            {
                var fileEntry = zipArchive.GetEntry(filePath);
                if (fileEntry == null)
                {
                    return false;
                }

                zipEntryBytes = ReadZipEntryBytes(fileEntry);
                return true;
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Error($"Failed to read the zip file entry '{filePath}' due to an exception: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Decompresses the whole entry into memory and returns its bytes; an empty entry yields an
        /// empty array rather than null.
        /// </summary>
        private static byte[] ReadZipEntryBytes(ZipArchiveEntry fileEntry)
        {
            using (var entryStream = fileEntry.Open())
            using (var memoryStream = new MemoryStream())
            {
                entryStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
