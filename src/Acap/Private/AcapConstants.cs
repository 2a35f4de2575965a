using System;

namespace CA.Core.Acap.Private;

/// <summary>
/// The acap constants.
/// </summary>
internal static class AcapConstants
{
    /// <summary>
    /// The IoT metadata app id.
    /// </summary>
    public const string MetadataAppId = "22929";

    /// <summary>
    /// The Video Motion Detection 2 application id.
    /// </summary>
    public const string Vmd2AppId = "8546";

    /// <summary>
    /// The Video Motion Detection 4 application id.
    /// </summary>
    public const string Vmd4AppId = "143440";

    /// <summary>
    /// The Video Motion Detection 4 MIPS ACAP bundle filename.
    /// </summary>
    public const string Vmd4MipsAcapBundleFileName = "TELVONEX_Video_Motion_Detection_4_2-5_mipsisa32r2el.eap";

    /// <summary>
    /// The Video Motion Detection 4 ARM v7 ACAP bundle filename.
    /// </summary>
    public const string Vmd4ArmV7BundleFileName = "TELVONEX_Video_Motion_Detection_4_2-5_armv7.eap";

    /// <summary>
    /// The Video Motion Detection 4 ARM v7 HF ACAP bundle filename.
    /// </summary>
    public const string Vmd4ArmV7HFBundleFileName = "TELVONEX_Video_Motion_Detection_4_2-5_armv7hf.eap";

    /// <summary>
    /// The Video Motion Detection 4 Aarch64 ACAP bundle filename.
    /// </summary>
    public const string Vmd4Aarch64BundleFileName = "TELVONEX_Video_Motion_Detection_4_3-3_aarch64.eap";

    /// <summary>
    /// The Video Motion Detection 2 application filename.
    /// </summary>
    public const string Vmd2ApplicationFileName = "TELVONEX_Video_Motion_Detection_2_2-0.eap";

    /// <summary>
    /// The FTP acap base URL.
    /// </summary>
    public const string FtpAcapBaseUrl = "http://downloads.example/ftp/pub_soft/applications/acap/";

    /// <summary>
    /// The Video Motion Detection 2 download URL.
    /// </summary>
    public const string Vmd2DownloadUrl = "http://downloads.example/ftp/pub_soft/applications/acap/VMD2/latest/TELVONEXVideoMotionDetection.eap";

    /// <summary>
    /// The Vmd4 download URL base.
    /// </summary>
    public const string Vmd4DownloadUrlBase = "http://downloads.example/ftp/pub_soft/applications/acap/VMD4/latest/";

    /// <summary>
    /// The Vmd4 MIPS download file name.
    /// </summary>
    public const string Vmd4MipsDownloadFileName = "TELVONEX_Video_Motion_Detection_4_mipsisa32r2el.eap";

    /// <summary>
    /// The Vmd4 ARM v7 download file name.
    /// </summary>
    public const string Vmd4ArmV7DownloadFileName = "TELVONEX_Video_Motion_Detection_4_armv7.eap";

    /// <summary>
    /// The Vmd4 ARM v7 HF download file name.
    /// </summary>
    public const string Vmd4ArmV7HFDownloadFileName = "TELVONEX_Video_Motion_Detection_4_armv7hf.eap";

    /// <summary>
    /// The Vmd4 Aarch64 download file name.
    /// </summary>
    public const string Vmd4Aarch64DownloadFileName = "TELVONEX_Video_Motion_Detection_4_aarch64.eap";

    /// <summary>
    /// The metadata file name.
    /// </summary>
    public const string MetaDataFileName = "TELVONEX_Video_Content_Stream_ACS_1_0-3_lua.eap";

    /// <summary>
    /// Gets the minimum embedded version for application SDK version 2.12.
    /// </summary>
    public static Version MinEmbeddedVersionForApplicationSdkVersion212 => new Version(2, 12);

    /// <summary>
    /// Gets the minimum embedded version demanded to install the Video Motion Detection 4 ACAP from web server.
    /// </summary>
    public static Version MinimumEmbeddedVersionDemandedToInstallVmd4 => MinEmbeddedVersionForApplicationSdkVersion212;
}
