using System;
using System.Collections.Generic;

namespace CA.Core.Acap
{
    /// <summary>
    /// Contains information about the application.
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <param name="name">The name of the application.</param>
        /// <param name="applicationId">The application id.</param>
        /// <param name="fileInfos">The file infos.</param>
        /// <param name="minimumEmbeddedDevelopmentVersion">The minimum SDK version supported.</param>
        public ApplicationInfo(
            string name,
            string applicationId,
            IReadOnlyList<ApplicationFileInfo> fileInfos,
            Version minimumEmbeddedDevelopmentVersion)
        {
            // Values are kept exactly as passed; FileInfos is whatever list the factory built, and
            // Name and ApplicationId are null for the local-file type.
            Name = name;
            ApplicationId = applicationId;
            FileInfos = fileInfos;
            MinimumEmbeddedDevelopmentVersion = minimumEmbeddedDevelopmentVersion;
        }
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets the application id.
        /// </summary>
        public string ApplicationId { get; }
        /// <summary>
        /// Gets the file infos.
        /// </summary>
        public IReadOnlyList<ApplicationFileInfo> FileInfos { get; }
        /// <summary>
        /// Gets the minimum SDK version supported.
        /// </summary>
        public Version MinimumEmbeddedDevelopmentVersion { get; }
    }
}
