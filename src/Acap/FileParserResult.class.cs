/*
 * Carries an application's id, name and version as values fixed at construction and readable
 * through getter-only properties.
 */
using System;

namespace CA.Core.Acap
{
    public class FileParserResult
    {
        /// <summary>
        /// Arguments are stored as given, with no null or format checks.
        /// </summary>
        public FileParserResult(string applicationId, string applicationName, Version applicationVersion)
        {
            this.ApplicationId = applicationId;
            this.ApplicationName = applicationName;
            this.ApplicationVersion = applicationVersion;
        }

        public string ApplicationId { get; }
        public string ApplicationName { get; }
        public Version ApplicationVersion { get; }
    }
}
