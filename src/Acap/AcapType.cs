/*
 * Enumerates the application kinds the parser can report bundled versions for.
 */
namespace CA.Core.Acap
{
    public enum AcapType
    {
        VideoMotionDetection4,
        VideoMotionDetection2,
        Metadata,
        LocalFile,
    }
}
