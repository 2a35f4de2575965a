// Stand-in for the outside WindowsClientApi.Streaming.MediaStreaming.QualityLevel: the stream quality an
// export names (CA.Core only passes it on and writes its name; it names no member).
namespace WindowsClientApi.Streaming.MediaStreaming
{
    public enum QualityLevel
    {
    }
}
