using System;

namespace CA.Core.Acap
{
    /// <summary>
    /// Combines architecture with download URL.
    /// </summary>
    public class ApplicationFileInfo
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ApplicationFileInfo"/> class.
        /// </summary>
        /// <param name="architecture">The architecture of the ACAP application.</param>
        /// <param name="downloadUri">The URL to where the application can be downloaded.</param>
        /// <param name="fileName">The file name to where the application is housed.</param>
        public ApplicationFileInfo(ApplicationArchitecture architecture, Uri downloadUri, string fileName)
        {
            // Arguments are stored as given with no null checks; the Metadata and LocalFile
            // entries depend on this because they pass a null download URI, and LocalFile also
            // passes a null file name.
            Architecture = architecture;
            DownloadUrl = downloadUri;
            FileName = fileName;
        }
        /// <summary>
        /// Gets the architecture.
        /// </summary>
        /// <value>
        /// The architecture.
        /// </value>
        public ApplicationArchitecture Architecture { get; }
        /// <summary>
        /// Gets the download URL.
        /// </summary>
        /// <value>
        /// The download URL.
        /// </value>
        public Uri DownloadUrl { get; }
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; }
    }
}
