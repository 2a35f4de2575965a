using System;
using Telvonex.Core.Contracts;

namespace CA.Core.Acap
{
    /// <summary>
    /// Version thresholds are expression-bodied properties, so each read returns a new Version
    /// instance and callers cannot alter a shared value. Several install minimums are aliases of
    /// the base SDK levels, so raising a base level also raises every requirement that points at
    /// it. Version comparison is component-wise, so 1.10 is above 1.2; writing 1.1 in place of 1.10
    /// would lower the bar.
    /// </summary>
    public static class AcapConstants
    {
        /// <summary>
        /// Represents the name of the embedded CrossLineDetection acap application.
        /// </summary>
        public const string CrossLineApplicationName = "CrossLineDetection";

        /// <summary>
        /// Represents the name of the embedded MetaData acap application.
        /// </summary>
        public const string MetadataApplicationName = "Metadata";

        /// <summary>
        /// Represents the name of the file the acap application gets downloaded as for the MetaData acap application.
        /// </summary>
        public const string MetaDataFileName = "TELVONEX_Video_Content_Stream_ACS_1_0-3_lua.eap";

        /// <summary>
        /// Represents the name of the embedded TELVONEX Motion Detection acap application.
        /// </summary>
        public const string Vmd2ApplicationName = "VideoMotionDetection";

        /// <summary>
        /// Below download URL is used to download acap application for Video Motion Detection 2. 
        /// Download option is selected only when VideoMotionDetection 2 acap application is selected but same is not available in the selected device. 
        /// </summary>
        public const string Vmd2DownloadUrl = "http://downloads.example/ftp/pub_soft/applications/acap/VMD2/latest/TELVONEXVideoMotionDetection.eap";

        /// <summary>
        /// During the installation if the VideoMotionDetection 2 acap application is not available, below file name is used to download from above URL.
        /// </summary>
        public const string Vmd2ApplicationFileName = "TELVONEX_Video_Motion_Detection_2_2-0.eap";

        /// <summary>
        /// Represents the name of the embedded TELVONEX Motion Detection version 3 acap application.
        /// </summary>
        public const string Vmd3ApplicationName = "VMD3";

        /// <summary>
        /// Represents the name of the embedded TELVONEX Motion Detection acap application.
        /// </summary>
        public const string Vmd4ApplicationName = "vmd";

        /// <summary>
        /// Represents the name of the file the mips acap application gets downloaded as for the TELVONEX Motion Detection version 4 application.
        /// </summary>
        public const string Vmd4MipsAcapBundleFileName =
            "TELVONEX_Video_Motion_Detection_4_0-2_mipsisa32r2el.eap";

        /// <summary>
        /// Represents the name of the file the armV7 acap application gets downloaded as for the TELVONEX Motion Detection version 4 application.
        /// </summary>
        public const string Vmd4ArmV7BundleFileName = "TELVONEX_Video_Motion_Detection_4_0-2_armv7.eap";

        /// <summary>
        /// Represents the name of the file the armV7hf acap application gets downloaded as for the TELVONEX Motion Detection version 4 application.
        /// </summary>
        public const string Vmd4ArmV7HFBundleFileName = "TELVONEX_Video_Motion_Detection_4_0-2_armv7hf.eap";
        
        /// <summary>
        /// Represent the mininum firmware version required to retrieve list of acap application using <see cref="TelvonexCommandTypes.ListAcapApplication"/> command
        /// The listing test needs to exactly the same logic as we use in DCP. That is why we cannot read the config command and the enough test only on supported firmware.
        /// </summary>
        public static Version MinFirmwareVersionSupportAcapListCommand => new Version(5, 40, 4);

        /// <summary>
        /// Min embedded development version that is needed to support ACAP
        /// </summary>
        public static Version MinEmbeddedVersionForAcap => new Version(1, 10);

        /// <summary>
        /// Min embedded development version that is needed to support v2 ACAP
        /// </summary>
        public static Version MinEmbeddedVersionForV2Acap => new Version(1, 20);

        /// <summary>
        /// Min embedded development version that supports the apps built with the version 2.0 SDK.
        /// </summary>
        public static Version MinEmbeddedVersionForApplicationSdkVersion2 => new Version(2, 0);

        /// <summary>
        /// Gets the Minimum embeddedVersion demanded to install the VMD4 ACAP application
        /// </summary>
        public static Version MinimumEmbeddedVersionDemandedToInstallVmd4 => Private.AcapConstants.MinEmbeddedVersionForApplicationSdkVersion212;

        /// <summary>
        /// Gets the Minimum embedded version demanded to install the VideoContentStream application 
        /// </summary>
        public static Version MinimumEmbeddedVersionDemandedToInstallVideoContentStream => MinEmbeddedVersionForV2Acap;

        /// <summary>
        /// Gets the Minimum embedded version demanded to install the VMD2 application 
        /// </summary>
        public static Version MinimumEmbeddedVersionDemandedToInstallVmd2 => MinEmbeddedVersionForAcap;

        /// <summary>
        /// Get the minimum version of VMD2 application that would be required to install along with VideoContentStream ACAP application
        /// </summary>
        public static Version MinimumVersionToInstallVmd2InCombinationWithVideoContentStream => MinEmbeddedVersionForApplicationSdkVersion2;
    }
}
