/*
 * Maps each ApplicationType to what is needed to fetch and install its ACAP application: a name,
 * an application id, the download files per architecture, and the minimum embedded development
 * version. GetApplicationInfo picks the name, id and version for each type and hands the file list
 * to GetApplicationFileInfo, which IsAnyArchitecture also reuses. Both switches cover the same
 * four types and throw for any other value, so a new ApplicationType has to be added to both.
 * Every call builds new objects and nothing is cached or shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;

namespace CA.Core.Acap
{
    /// <summary>
    /// Factory to help create <see cref="ApplicationInfo"/> instances.
    /// </summary>
    public static class ApplicationInfoFactory
    {
        /// <summary>
        /// Gets the application information for the specified application type.
        /// </summary>
        /// <param name="appType">The application type.</param>
        /// <returns></returns>
        public static ApplicationInfo GetApplicationInfo(ApplicationType appType)
        {
            switch (appType)
            {
                case ApplicationType.VideoMotionDetection2:
                    return new ApplicationInfo(
                        AcapConstants.Vmd2ApplicationName,
                        Private.AcapConstants.Vmd2AppId,
                        GetApplicationFileInfo(appType),
                        AcapConstants.MinEmbeddedVersionForAcap);
                // VMD4 reads its minimum version straight from Private.AcapConstants. This is the
                // same property that AcapConstants.MinimumEmbeddedVersionDemandedToInstallVmd4
                // returns.
                case ApplicationType.VideoMotionDetection4:
                    return new ApplicationInfo(
                        AcapConstants.Vmd4ApplicationName,
                        Private.AcapConstants.Vmd4AppId,
                        GetApplicationFileInfo(appType),
                        Private.AcapConstants.MinEmbeddedVersionForApplicationSdkVersion212);
                case ApplicationType.Metadata:
                    return new ApplicationInfo(
                        AcapConstants.MetadataApplicationName,
                        Private.AcapConstants.MetadataAppId,
                        GetApplicationFileInfo(appType),
                        AcapConstants.MinEmbeddedVersionForV2Acap);
                // This case passes null for both name and id, so callers cannot use those values
                // for a local file.
                case ApplicationType.LocalFile:
                    // A local file may contain bundles for multiple architetures, we need to read the file first before we can get the version etc.
                    // Currently we do not support local files, so we only return a default value.
                    return new ApplicationInfo(
                        null,
                        null,
                        GetApplicationFileInfo(appType),
                        AcapConstants.MinEmbeddedVersionForAcap); 
                // Reached for any value not listed above, including an integer cast to
                // ApplicationType that is outside the enum.
                default:
                    throw Asserter.FailException("Unexpected application type selected: {0}", appType);
            }
        }
        /// <summary>
        /// Gets the application information associated to the apps linked to the specified application type.
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyList<ApplicationFileInfo> GetApplicationFileInfo(ApplicationType appType)
        {
            switch (appType)
            {
                case ApplicationType.VideoMotionDetection4:
                    // VMD4 is the only type with one entry per architecture: Mips, ArmV7 and
                    // ArmV7HF. It has no Any entry and nothing for Cris or ArmV6. The downloaded
                    // name carries no version, but FileName holds the versioned constant. For
                    // example, the armv7 bundle downloads as
                    // "TELVONEX_Video_Motion_Detection_4_armv7.eap" and its FileName is
                    // "TELVONEX_Video_Motion_Detection_4_0-2_armv7.eap".
                    return new List<ApplicationFileInfo>
                    {
                        new ApplicationFileInfo(
                            ApplicationArchitecture.Mips,
                            GetVmd4DownloadUri("TELVONEX_Video_Motion_Detection_4_mipsisa32r2el.eap"),
                            AcapConstants.Vmd4MipsAcapBundleFileName),
                        new ApplicationFileInfo(
                            ApplicationArchitecture.ArmV7,
                            GetVmd4DownloadUri("TELVONEX_Video_Motion_Detection_4_armv7.eap"),
                            AcapConstants.Vmd4ArmV7BundleFileName),
                        new ApplicationFileInfo(
                            ApplicationArchitecture.ArmV7HF,
                            GetVmd4DownloadUri("TELVONEX_Video_Motion_Detection_4_armv7hf.eap"),
                            AcapConstants.Vmd4ArmV7HFBundleFileName)
                    };
                case ApplicationType.VideoMotionDetection2:
                    return new List<ApplicationFileInfo>
                    {
                        new ApplicationFileInfo(
                            ApplicationArchitecture.Any,
                            new Uri(AcapConstants.Vmd2DownloadUrl),
                            AcapConstants.Vmd2ApplicationFileName)
                    };
                // Metadata gets a null download Uri; only its file name is set.
                case ApplicationType.Metadata:
                    return new List<ApplicationFileInfo>
                    {
                        new ApplicationFileInfo(
                            ApplicationArchitecture.Any,
                            null,
                            AcapConstants.MetaDataFileName)
                    };
                // Both the Uri and the file name are null here. The single Any entry still makes
                // IsAnyArchitecture return true for LocalFile.
                case ApplicationType.LocalFile:
                    return new List<ApplicationFileInfo>
                    {
                        new ApplicationFileInfo(
                            ApplicationArchitecture.Any,
                            null,
                            null)
                    };
                // Kept in step with the switch in GetApplicationInfo, which calls this method for
                // every type it accepts.
                default:
                    throw Asserter.FailException("Unexpected application type selected: {0}", appType);
            }
        }

        /// <summary>
        /// Can determine whether an application exists for any architecture.
        /// </summary>
        public static bool IsAnyArchitecture(ApplicationType applicationType)
        {
            // VMD2, Metadata and LocalFile give true because each has one Any entry. VMD4 gives
            // false because all three of its entries name a specific architecture. An unlisted
            // type throws inside GetApplicationFileInfo instead of returning false.
            return 
                GetApplicationFileInfo(applicationType)
                .Any(file => file.Architecture == ApplicationArchitecture.Any);
        }

        private static Uri GetVmd4DownloadUri(string fileName)
        {
            // The base ends with a slash, so resolving the relative file name against it appends
            // the name inside the latest folder. Without that trailing slash, Uri resolution would
            // replace the last path segment instead.
            var vmd4DownloadUrl = new Uri("http://downloads.example/ftp/pub_soft/applications/acap/VMD4/latest/");
            var fullDownloadUrl = new Uri(vmd4DownloadUrl, fileName);
            return fullDownloadUrl;
        }
    }
}
