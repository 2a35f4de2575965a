/*
 * Gathers the minimum firmware and embedded version thresholds used to decide which application
 * features a device supports.
 */
using System;

namespace CA.Core.Acap.Constants;

public static class AcapVersions
{
    /// <summary>
    /// Each property is expression-bodied, so every read builds a new Version instance.
    /// </summary>
    public static Version MinFirmwareVersionSupportAcapListCommand => new Version(5, 40, 4);

    public static Version MinEmbeddedVersionForAcap => new Version(1, 10);
    public static Version MinEmbeddedVersionForV2Acap => new Version(1, 20);
    public static Version MinEmbeddedVersionForApplicationSdkVersion2 => new Version(2, 0);
    public static Version MinimumVersionToInstallVideoContentStream => MinEmbeddedVersionForApplicationSdkVersion2;
}
