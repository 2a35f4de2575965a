/*
 * Reads application info from a file path or raw bytes, and looks up bundled versions.
 */
using System;

namespace CA.Core.Acap
{
    public interface IAcapFileParser
    {
        AcapApplicationInfo GetApplicationFileInfo(string filePath);
        AcapApplicationInfo GetApplicationFileInfo(byte[] acapFileRawContent);
        bool TryGetBundledFileVersion(AcapType acapType, AcapArchitecture acapArchitecture, out Version result);
    }
}
