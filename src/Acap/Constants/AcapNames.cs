/*
 * Holds fixed application name strings, one per built-in analytics or helper application, so
 * callers compare against these exact literals; their casing varies, e.g. "vmd" versus "VMD3".
 */
namespace CA.Core.Acap.Constants;

public static class AcapNames
{
    // Built-in analytics appl names
    public const string CrossLineApplicationName = "CrossLineDetection";
    public const string MetadataApplicationName = "Metadata";
    public const string Vmd2ApplicationName = "VideoMotionDetection";
    public const string Vmd3ApplicationName = "VMD3";
    public const string Vmd4ApplicationName = "vmd";
    public const string WatchdogApplicationName = "acs_watchdog";
    public const string ImageHealthApplicationName = "TELVONEXImageHealthAnalytics";
}
