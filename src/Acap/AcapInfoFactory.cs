namespace CA.Core.Acap;

using Telvonex.Core.Contracts;

using CA.Core.Acap.Constants;
using CA.Core.Acap.Private;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The acap info factory.
/// </summary>
public static class AcapInfoFactory
{
    /// <summary>
    /// Checks if the ACAP supports the given architecture.
    /// </summary>
    /// <param name="acapType">
    /// The acap type to check.
    /// </param>
    /// <param name="acapArchitecture">
    /// The architecture to check.
    /// </param>
    /// <returns>
    /// The result of the check.
    /// </returns>
    public static bool AcapSupportsArchitecture(AcapType acapType, AcapArchitecture acapArchitecture)
    {
        // An Any-architecture entry satisfies every architecture. Otherwise there must be an exact
        // match.
        IReadOnlyList<AcapFileInfo> bundledFileInfos = GetAcapFileInfo(acapType);
        return bundledFileInfos.Any(info => info.Architecture == AcapArchitecture.Any) ||
               bundledFileInfos.Contains(info => info.Architecture == acapArchitecture);
    }

    /// <summary>
    /// Checks if the ACAP supports the given embedded SDK version.
    /// </summary>
    /// <param name="acapType">
    /// The acap type to check.
    /// </param>
    /// <param name="version">
    /// The SDK version to check.
    /// </param>
    /// <returns>
    /// The result of the check.
    /// </returns>
    public static bool AcapSupportsSdkVersion(AcapType acapType, Version version)
    {
        // Compares against the per-type minimum. Unknown types fall back to the VMD2 minimum.
        return version >= GetMinimumEmbeddedDevelopmentVersion(acapType);
    }

    /// <summary>
    /// Returns whether the ACAP is of type "Any architecture".
    /// </summary>
    /// <param name="acapType">
    /// The acap type to check.
    /// </param>
    /// <returns>
    /// Whether the ACAP is of "Any architecture" type .
    /// </returns>
    public static bool IsAnyArchitecture(AcapType acapType)
    {
        return GetAcapFileInfo(acapType).Any(file => file.Architecture == AcapArchitecture.Any);
    }

    /// <summary>
    /// Gets acap file info.
    /// </summary>
    /// <param name="appType">
    /// The app type.
    /// </param>
    /// <returns>
    /// The AcapFileCollection.
    /// </returns>
    /// <exception cref="ParameterException">
    /// Unexpected application type selected.
    /// </exception>
    public static IReadOnlyList<AcapFileInfo> GetAcapFileInfo(AcapType appType)
    {
        // LocalFile gets a fresh single Any entry with no URI and no file name, so GetFileName
        // returns null for it.
        switch (appType)
        {
            case AcapType.VideoMotionDetection4:
                return AcapConstantInfo.Vmd4FileInfo;
            case AcapType.VideoMotionDetection2:
                return AcapConstantInfo.Vmd2FileInfo;
            case AcapType.Metadata:
                return AcapConstantInfo.MetadataFileInfo;
            case AcapType.LocalFile:
                return new List<AcapFileInfo> { new AcapFileInfo(AcapArchitecture.Any, null, null) };
            default:
                // Any type not handled above throws instead of returning an empty list.
                throw Asserter.FailException("Unexpected application type selected: {0}", appType);
        }
    }

    /// <summary>
    /// Returns the ACAP ID for stored the <paramref name="acapType"/>.
    /// </summary>
    /// <param name="acapType">
    /// The type of ACAP for which to return a id.
    /// </param>
    /// <returns>
    /// The ACAP id.
    /// </returns>
    /// <exception cref="ParameterException">
    /// Thrown if the acapType is <see cref="AcapType.LocalFile"/>.
    /// </exception>
    public static string GetAcapId(AcapType acapType)
    {
        // LocalFile has no constant ID, because its AcapInfo carries a null ID.
        if (acapType == AcapType.LocalFile)
        {
            throw Asserter.FailException("ACAP id cannot be retrieved from constant when local file");
        }

        return GetAcapInfo(acapType).ApplicationId;
    }

    /// <summary>
    /// Returns the ACAP name based on the acap type.
    /// </summary>
    /// <param name="acapType">
    /// The acap type to get the app name from.
    /// </param>
    /// <returns>
    /// The name of the provided acap.
    /// </returns>
    public static string GetAcapName(AcapType acapType)
    {
        // Null for LocalFile, whose AcapInfo has no name.
        return GetAcapInfo(acapType).Name;
    }

    /// <summary>
    /// Returns the acap file name.
    /// </summary>
    /// <param name="acapType">
    /// The acap type to get the app name from.
    /// </param>
    /// <param name="acapArchitecture">
    /// The acap architecture to get the app name from.
    /// </param>
    /// <returns>
    /// The file name of the acap.
    /// </returns>
    public static string GetFileName(AcapType acapType, AcapArchitecture acapArchitecture)
    {
        // Takes the first entry that matches the exact architecture or Any, in list order. Returns
        // null when neither is found.
        AcapFileInfo acapFileInfo =
            GetAcapFileInfo(acapType).FirstOrDefault(info => info.Architecture == acapArchitecture ||
                                                             info.Architecture == AcapArchitecture.Any);
        return acapFileInfo?.FileName;
    }

    /// <summary>
    /// Gets the minimum embedded development version.
    /// </summary>
    /// <param name="acapType">
    /// The acap type.
    /// </param>
    /// <returns>
    /// The minimum embedded development version.
    /// </returns>
    public static Version GetMinimumEmbeddedDevelopmentVersion(AcapType acapType)
    {
        switch (acapType)
        {
            case AcapType.VideoMotionDetection4:
                return AcapConstants.MinimumEmbeddedVersionDemandedToInstallVmd4;
            case AcapType.Metadata:
                return AcapVersions.MinimumVersionToInstallVideoContentStream;
            case AcapType.VideoMotionDetection2:
                return AcapVersions.MinEmbeddedVersionForAcap;
            default:
                // Using the same version as VMD2 when we can't fetch it from the current eap file. 
                // E.g. if we set the ACAP as local file for example
                return AcapVersions.MinEmbeddedVersionForAcap;
        }
    }

    /// <summary>
    /// Gets the acap file name.
    /// </summary>
    /// <param name="acapType">
    /// The app config.
    /// </param>
    /// <param name="acapArchitecture">
    /// The acap architecture.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <returns>
    /// The result of the operation.
    /// </returns>
    public static bool TryGetFileName(AcapType acapType, AcapArchitecture acapArchitecture, out string fileName)
    {
        // False both when no entry matches and when the matching entry has no file name, as with
        // LocalFile.
        fileName = GetFileName(acapType, acapArchitecture);
        return fileName != null;
    }

    static AcapInfo GetAcapInfo(AcapType acapType)
    {
        switch (acapType)
        {
            case AcapType.VideoMotionDetection2:
                return AcapConstantInfo.Vmd2AcapInfo;
            case AcapType.VideoMotionDetection4:
                return AcapConstantInfo.Vmd4AcapInfo;
            case AcapType.Metadata:
                return AcapConstantInfo.MetadataAcapInfo;
            case AcapType.LocalFile:
                return AcapConstantInfo.LocalFileAcapInfo;
            default:
                throw Asserter.FailException("Unexpected application type selected: {0}", acapType);
        }
    }
}
