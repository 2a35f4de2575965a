/*
 * Holds the fixed catalogue that AcapInfoFactory reads: per-type lists of package files and
 * per-type records of name, application id and minimum embedded version. The metadata file list is
 * one static instance shared by every caller. Every other property builds a new list or record on
 * each read, so a change a caller makes to one is never seen by later callers. Files marked Any
 * serve every device, while VMD4 has one entry per architecture, each with its own download
 * address and bundle name.
 */
namespace CA.Core.Acap.Private;

using System;
using System.Collections.Generic;
using CA.Core.Acap.Constants;

/// <summary>
/// The acap constant info.
/// </summary>
internal static class AcapConstantInfo
{
    /// <summary>
    /// The metadata file info.
    /// </summary>
    public static readonly List<AcapFileInfo> MetadataFileInfo = new List<AcapFileInfo> { new AcapFileInfo(AcapArchitecture.Any, null, AcapConstants.MetaDataFileName) };

    /// <summary>
    /// Gets the vmd4 file info.
    /// </summary>
    public static List<AcapFileInfo> Vmd4FileInfo
    {
        get
        {
            // Four entries, one per architecture, and none is Any, so a device architecture
            // outside these four finds no file name and is reported as unsupported by
            // AcapInfoFactory.
            return new List<AcapFileInfo>
                       {
                           new AcapFileInfo(AcapArchitecture.Mips, GetVmd4DownloadUri(AcapConstants.Vmd4MipsDownloadFileName), AcapConstants.Vmd4MipsAcapBundleFileName),
                           new AcapFileInfo(AcapArchitecture.ArmV7, GetVmd4DownloadUri(AcapConstants.Vmd4ArmV7DownloadFileName), AcapConstants.Vmd4ArmV7BundleFileName), 
                           new AcapFileInfo(AcapArchitecture.ArmV7HF, GetVmd4DownloadUri(AcapConstants.Vmd4ArmV7HFDownloadFileName), AcapConstants.Vmd4ArmV7HFBundleFileName),
                           new AcapFileInfo(AcapArchitecture.Aarch64, GetVmd4DownloadUri(AcapConstants.Vmd4Aarch64DownloadFileName), AcapConstants.Vmd4Aarch64BundleFileName),
                       };
        }
    }

    /// <summary>
    /// Gets the vmd2 file info.
    /// </summary>
    public static List<AcapFileInfo> Vmd2FileInfo
    {
        get
        {
            return new List<AcapFileInfo>
                       {
                           new AcapFileInfo(
                               AcapArchitecture.Any,
                               new Uri(AcapConstants.Vmd2DownloadUrl),
                               AcapConstants.Vmd2ApplicationFileName)
                       };
        }
    }

    /// <summary>
    /// Gets the vmd2 acap info.
    /// </summary>
    public static AcapInfo Vmd2AcapInfo
    {
        get
        {
            return new AcapInfo("VideoMotionDetection", AcapConstants.Vmd2AppId, AcapVersions.MinEmbeddedVersionForAcap);
        }
    }

    /// <summary>
    /// Gets the vmd4 acap info.
    /// </summary>
    public static AcapInfo Vmd4AcapInfo
    {
        get
        {
            return new AcapInfo("vmd", AcapConstants.Vmd4AppId, AcapConstants.MinEmbeddedVersionForApplicationSdkVersion212);
        }
    }

    /// <summary>
    /// Gets the metadata acap info.
    /// </summary>
    public static AcapInfo MetadataAcapInfo
    {
        get
        {
            return new AcapInfo("Metadata", AcapConstants.MetadataAppId, AcapVersions.MinimumVersionToInstallVideoContentStream);
        }
    }

    /// <summary>
    /// Gets the local file acap info
    /// </summary>
    public static AcapInfo LocalFileAcapInfo
    {
        get
        {
            // Name and id are null, so GetAcapName returns null for a local file; GetAcapId
            // rejects that type before it reaches this record.
            return new AcapInfo(null, null, AcapVersions.MinEmbeddedVersionForAcap);
        }
    }

    static Uri GetVmd4DownloadUri(string fileName)
    {
        // The base ends with a slash, so the file name is appended after the last folder rather
        // than replacing it.
        return new Uri(new Uri(AcapConstants.Vmd4DownloadUrlBase), fileName);
    }
}
