/*
 * Loads a bundled component from its root folder. It checks that plugin.zip exists, reads the
 * signature and certificate files into memory, and wraps them in a ComponentContent whose ZIP
 * stream is opened only on demand. A missing required piece or a read failure is logged and
 * reported as null. Missing intermediate or root certificates are tolerated only when the
 * development feature for partial validation is switched on.
 */
using System;
using System.IO;
using CA.Core.FeatureToggling;
using CA.Core.FileSystem;
using Telvonex.Core.Logging;
using CA.Core.Components.Security.Validation;

namespace CA.Core.Components.Security.Private
{
    internal class BundledComponentContentFactory : IBundledComponentContentFactory
    {
        private readonly IDirectoryWrapper directoryWrapper;
        private readonly IFileUtilities fileUtilities;
        private readonly IDevelopmentFeatures developmentFeatures;

        public BundledComponentContentFactory(
            IDirectoryWrapper directoryWrapper,
            IFileUtilities fileUtilities,
            IDevelopmentFeatures developmentFeatures)
        {
            this.directoryWrapper = directoryWrapper;
            this.fileUtilities = fileUtilities;
            this.developmentFeatures = developmentFeatures;
        }

        /// <summary>
        /// Returns null rather than throwing when the folder is missing or when building the
        /// content fails with a non-fatal error.
        /// </summary>
        public IComponentContent Create(string componentRootFolderPath)
        {
            if (!this.directoryWrapper.Exists(componentRootFolderPath))
            {
                Log.Warn($"No component root folder found for path '{componentRootFolderPath}'");
                return null;
            }

            try
            {
                return CreateComponentRootFolderContent(componentRootFolderPath);
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                // Non-fatal exceptions from building the content are logged here and turned into
                // null, so they do not propagate out of Create.
                Log.Warn($"An error occurred while reading the content of the component folder '{componentRootFolderPath}'. {exception}");
                return null;
            }
        }

        private ComponentContent CreateComponentRootFolderContent(string componentRootFolderPath)
        {
            var componentZipFilePath = Path.Combine(componentRootFolderPath, "plugin.zip");
            var leafCertificateFilePath = Path.Combine(componentRootFolderPath, "certificate.crt");
            var intermediateCertificateFilePath = Path.Combine(componentRootFolderPath, "intermediate.crt");
            var rootCertificateFilePath = Path.Combine(componentRootFolderPath, "root.crt");
            var signatureFilePath = Path.Combine(componentRootFolderPath, "signature.sig");

            // The ZIP is only checked for existence here and is not read. The lambda opens it
            // later, each time CreateComponentZipFileStream is called, so a file removed in
            // between surfaces then as an exception from ZipFileStream.OpenArchive.
            if (!this.fileUtilities.Exists(componentZipFilePath))
            {
                Log.Warn($"Invalid component format for '{componentRootFolderPath}'; missing component file: {ComponentConstants.ComponentFileName}");
                return null;
            }

            // The leaf certificate and the signature are mandatory whatever the feature toggles
            // say, and a read error counts the same as a missing file.
            if (!this.TryReadFileBytes(leafCertificateFilePath, out var leafCertificate))
            {
                Log.Warn($"Invalid component format for '{componentRootFolderPath}'; missing certificate file: {ComponentConstants.LeafCertificateFileName}");
                return null;
            }

            if (!this.TryReadFileBytes(signatureFilePath, out var signature))
            {
                Log.Warn($"Invalid component format for '{componentRootFolderPath}'; missing signature file: {ComponentConstants.SignatureFileName}");
                return null;
            }

            // When partial validation is allowed, a missing intermediate or root certificate
            // leaves that argument null in the resulting ComponentContent, and only a debug
            // message is logged.
            if (!this.TryReadFileBytes(intermediateCertificateFilePath, out var intermediateCertificate))
            {
                if (!this.developmentFeatures.AllowComponentInstallationWithPartialValidation)
                {
                    Log.Warn($"Invalid component format for '{componentRootFolderPath}'; missing intermediate certificate file: {ComponentConstants.IntermediateCertificateFileName}");
                    return null;
                }

                Log.Debug($"Component format without intermediate certificate file in '{componentRootFolderPath}': {ComponentConstants.IntermediateCertificateFileName}");
            }

            if (!this.TryReadFileBytes(rootCertificateFilePath, out var rootCertificate))
            {
                if (!this.developmentFeatures.AllowComponentInstallationWithPartialValidation)
                {
                    Log.Warn($"Invalid component format for '{componentRootFolderPath}'; missing root certificate file: {ComponentConstants.RootCertificateFileName}");
                    return null;
                }

                Log.Debug($"Component format without root certificate file in '{componentRootFolderPath}': {ComponentConstants.RootCertificateFileName}");
            }

            return new ComponentContent(
                componentZipFilePath,
                () => ZipFileStream.OpenArchive(componentZipFilePath),
                signature,
                leafCertificate,
                intermediateCertificate,
                rootCertificate);
        }

        /// <summary>
        /// Reads the whole file into a byte array. It returns false, with fileBytes left null, when
        /// the file does not exist or reading throws a non-fatal exception, and it logs the
        /// exception case as an error.
        /// </summary>
        private bool TryReadFileBytes(string filePath, out byte[] fileBytes)
        {
            fileBytes = null;

            try
            {
                if (!this.fileUtilities.Exists(filePath))
                {
                    return false;
                }

                // The using blocks dispose both streams before the array is returned, so no file
                // handle stays open after the read.
                using (var fileStream = this.fileUtilities.Open(filePath, FileMode.Open, FileAccess.Read))
                using (var memoryStream = new MemoryStream())
                {
                    fileStream.CopyTo(memoryStream);

                    fileBytes = memoryStream.ToArray();

                    return true;
                }
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Error($"Failed to read the file '{filePath}' due to an exception: {exception}");
                return false;
            }
        }
    }
}
