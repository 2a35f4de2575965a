/*
 * Holds the fields read for one application package and turns its three separate version parts
 * into a System.Version. The parts are kept as raw strings, and ApplicationVersion joins them on
 * each read through ConcatenateVersionNumbers and parses the result. When parsing fails it falls
 * back to 0.0.
 */
using System;

namespace CA.Core.Acap
{
    public class PackageConfFileInfo
    {
        private readonly string applicationMajorVersion;
        private readonly string applicationMinorVersion;
        private readonly string applicationMicroVersion;


        public PackageConfFileInfo(
            string appName,
            string appType,
            string packageName,
            string applicationId,
            string applicationMajorVersion,
            string applicationMinorVersion,
            string applicationMicroVersion,
            string httpCgiPaths)
        {
            AppName = appName;
            AppType = appType;
            PackageName = packageName;
            ApplicationId = applicationId;
            HttpCgiPaths = httpCgiPaths;

            this.applicationMajorVersion = applicationMajorVersion;
            this.applicationMinorVersion = applicationMinorVersion;
            this.applicationMicroVersion = applicationMicroVersion;
        }


        public string AppName { get; }


        public string AppType { get; }


        public string PackageName { get; }


        public string ApplicationId { get; }


        public string HttpCgiPaths { get; }


        /// <summary>
        /// Parsed on every read. Version.TryParse needs at least a major and a minor part, so major
        /// "1" with a blank minor gives "1", which fails and yields 0.0. Non-numeric parts also
        /// yield 0.0.
        /// </summary>
        public Version ApplicationVersion
        {
            get
            {
                Version version;
                if (!Version.TryParse(ConcatenateVersionNumbers(), out version))
                {
                    return new Version(0, 0);
                }

                return version;
            }
        }


        /// <summary>
        /// Stops at the first blank part, so later parts are dropped: major "2", blank minor and
        /// micro "5" give "2". Major "2", minor "4" and micro "1" give "2.4.1".
        /// </summary>
        private string ConcatenateVersionNumbers()
        {
            if (string.IsNullOrWhiteSpace(applicationMajorVersion))
            {
                return string.Empty;
            }

            var version = applicationMajorVersion;

            if (string.IsNullOrWhiteSpace(applicationMinorVersion))
            {
                return version;
            }

            version += "." + applicationMinorVersion;

            if (string.IsNullOrWhiteSpace(applicationMicroVersion))
            {
                return version;
            }

            version += "." + applicationMicroVersion;

            return version;
        }
    }
}
