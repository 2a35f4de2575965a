/*
 * Reads a firmware image's version and hardware IDs from an info block at a fixed position. When
 * that block is absent or unusable, it falls back to the injected service, which extracts them
 * from the whole image. Both public entry points seek to byte 512 and hand off to one private
 * parser. That parser checks a magic word and then picks a field layout by the block's major
 * format number. Format 3 blocks only point, through a chain of absolute offsets, at another block
 * that is parsed recursively. Fields are read forward after each seek, so the stream must support
 * seeking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace CA.Core.Firmware.Private
{
    /// <summary>
    /// Reads header information about firmware from a firmware file.
    /// </summary>
    internal class FirmwareFileInfoReader : IFirmwareFileInfoReader
    {
        /// <summary>
        /// The block starts 0x200 (512) bytes into the image, so its first three words occupy bytes
        /// 512 to 523.
        /// </summary>
        private const uint FirmwareInfoOffset = 0x200u;
        private const int FirmwareInfoReleaseLength = 32;
        private const int FirmwareInfo1HwidLength = 8;
        private const int FirmwareInfo1HwidExtendedLength = 32;
        private const int FirmwareInfo2HwidLength = 40;
        private const string FirmwareInfoNoRelease = "no release";
        /// <summary>
        /// Only a block that begins with this word is parsed; any other value sends the whole
        /// stream to the service.
        /// </summary>
        private const uint FirmwareInfoMagicInitialized = 0xa931e6b3;

        private readonly IFirmwareFileInfoService firmwareFileInfoService;

        public FirmwareFileInfoReader(IFirmwareFileInfoService firmwareFileInfoService)
        {
            this.firmwareFileInfoService = firmwareFileInfoService;
        }

        public async Task<FirmwareFileInfo> GetFirmwareFileInfoAsync(string path, CancellationToken ct)
        {
            // FileShare.Read lets other readers keep the file open, and the stream is disposed
            // only after the awaited parse finishes.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return await this.GetFirmwareFileInfoAsync(fileStream, ct);
            }
        }

        public async Task<FirmwareFileInfo> GetFirmwareFileInfoAsync(Stream stream, CancellationToken ct)
        {
            // The position is absolute, so earlier reads on a reused stream do not matter; a
            // non-seekable stream throws here.
            stream.Seek(FirmwareInfoOffset, SeekOrigin.Begin);
            return await this.ReadFirmwareFileInfoAsync(stream, ct);
        }

        private async Task<FirmwareFileInfo> ReadFirmwareFileInfoAsync(Stream stream, CancellationToken ct)
        {
            var firmwareInfoMagic = await ReadUInt32Async(stream, ct);

            if (firmwareInfoMagic != FirmwareInfoMagicInitialized)
            {
                // Rewinding lets the service read the image from its start rather than from just
                // after the magic word.
                stream.Seek(0, SeekOrigin.Begin);
                var version = await this.firmwareFileInfoService.ExtractVersionAsync(stream);
                var identifiers = await this.firmwareFileInfoService.ExractHardwareIdsAsync(stream);
                return new FirmwareFileInfo(version, identifiers);
            }
            else
            {
                var formatVersionMajor = await ReadUInt32Async(stream, ct);
                var formatVersionMinor = await ReadUInt32Async(stream, ct);
                // A word above int.MaxValue turns negative when cast, and the Version constructor
                // then throws instead of returning a result.
                var formatVersion = new Version((int)formatVersionMajor, (int)formatVersionMinor);
                SoftwareVersion releaseVersion = null;
                IList<HardwareId> identifiers;

                if (formatVersion.Major == 1)
                {
                    // In format 1 a 32-byte field is skipped; the 8-byte identifier then lies at
                    // bytes 556 to 563, the extended one at 564 to 595 and the release at 596 to
                    // 627.
                    stream.Seek(FirmwareInfoReleaseLength, SeekOrigin.Current);

                    var identifierString = await ReadStringAsync(stream, FirmwareInfo1HwidLength, ct);
                    if (formatVersion.Minor >= 2)
                    {
                        var extIdentifierString = await ReadStringAsync(stream, FirmwareInfo1HwidExtendedLength, ct);

                        if (!string.IsNullOrWhiteSpace(extIdentifierString))
                        {
                            // Joining with a colon sends both parts through the same splitter, so
                            // "AB" and "CD" become the list AB, CD.
                            identifierString += ":" + extIdentifierString;
                        }
                    }

                    identifiers = ParseHardwareIds(identifierString);

                    if (formatVersion.Minor >= 3)
                    {
                        var releaseString = await ReadStringAsync(stream, FirmwareInfoReleaseLength, ct);
                        releaseVersion = new SoftwareVersion(releaseString.Trim());
                    }
                }
                else if (formatVersion.Major == 2)
                {
                    // Format 2 skips 24 bytes, so the 40-byte identifier list starts at byte 548,
                    // and a release field, from minor 2 on, starts at 588.
                    stream.Seek(24, SeekOrigin.Current);
                    var identifiersString = await ReadStringAsync(stream, FirmwareInfo2HwidLength, ct);

                    identifiers = ParseHardwareIds(identifiersString);

                    if (formatVersion.Minor >= 2)
                    {
                        var releaseString = await ReadStringAsync(stream, FirmwareInfoReleaseLength, ct);
                        releaseVersion = new SoftwareVersion(releaseString.Trim());
                    }
                }
                else if (formatVersion.Major == 3)
                {
                    // A format 3 block carries no fields of its own here, only an absolute offset
                    // to the next block.
                    var extensionOffset = await ReadUInt32Async(stream, ct);
                    var visitedOffsets = new HashSet<uint>();
                    // HashSet.Add returns false for an offset already seen, which ends the loop on
                    // a cycle; a chain 0x400, 0x800, 0x400 stops at the second 0x400.
                    while (visitedOffsets.Add(extensionOffset))
                    {
                        stream.Seek(extensionOffset, SeekOrigin.Begin);
                        // The second word is read only when the magic matches; a block without the
                        // magic, or with a major other than 3, ends the chain.
                        if (await ReadUInt32Async(stream, ct) != FirmwareInfoMagicInitialized
                            || await ReadUInt32Async(stream, ct) != 3u)
                        {
                            // Seeking back lets the recursive call recheck the magic, so a format
                            // 1 or 2 block there is parsed normally and a missing magic falls back
                            // to the service.
                            stream.Seek(extensionOffset, SeekOrigin.Begin);
                            return await ReadFirmwareFileInfoAsync(stream, ct);
                        }

                        // The word after the major number is discarded so that the next read lands
                        // on the following offset.
                        await ReadUInt32Async(stream, ct);
                        extensionOffset = await ReadUInt32Async(stream, ct);
                    }

                    Log.Info("Firmware info extension offsets form a cycle, fallback to old parsing technique");
                    stream.Seek(0, SeekOrigin.Begin);
                    var chainVersion = await this.firmwareFileInfoService.ExtractVersionAsync(stream);
                    var chainIdentifiers = await this.firmwareFileInfoService.ExractHardwareIdsAsync(stream);
                    return new FirmwareFileInfo(chainVersion, chainIdentifiers);
                }
                else
                {
                    /* 
                        Extract the information from the file instead of reading the info block
                        when the info block has an unsupported version.
                    */
                    Log.Info("Uknown version of firmware info, fallback to old parsing technique");
                    releaseVersion = await this.firmwareFileInfoService.ExtractVersionAsync(stream);
                    identifiers = await this.firmwareFileInfoService.ExractHardwareIdsAsync(stream);
                }

                // A missing or blank value, or "no release" in any letter case, counts as absent
                // and is replaced by the service's result.
                if (releaseVersion == null
                    || string.IsNullOrWhiteSpace(releaseVersion.ToString())
                    || string.Equals(releaseVersion.ToString(), FirmwareInfoNoRelease, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only 1.3+ and 2.2+ have a release field, so the log flags an empty field
                    // there; older minors leave the value null and fall back quietly.
                    if ((formatVersion.Major == 1 && formatVersion.Minor >= 3) || (formatVersion.Major == 2 && formatVersion.Minor >= 2))
                    {
                        Log.Info("No release information: FirmwareInfomationVersion: {0} Release: {1}", formatVersion, releaseVersion);
                    }

                    releaseVersion = await this.firmwareFileInfoService.ExtractVersionAsync(stream);
                }

                return new FirmwareFileInfo(releaseVersion, identifiers);
            }
        }

        private static IList<HardwareId> ParseHardwareIds(string ids)
        {
            // " AB : :CD" yields AB and CD, and a blank string yields an empty list.
            return ids.Split(new[] { ':' }).Select(id => id.Trim()).Where(id => !string.IsNullOrEmpty(id)).Select(id => new HardwareId(id)).ToList();
        }

        private static async Task<uint> ReadUInt32Async(Stream stream, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            byte[] buffer = new byte[4];
            await stream.ReadAsync(buffer, 0, 4, ct);
            // BitConverter uses the machine's byte order, which is little-endian on common
            // platforms.
            return BitConverter.ToUInt32(buffer, 0);
        }

        private static async Task<string> ReadStringAsync(Stream stream, int length, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Encoding.ASCII turns any byte above 0x7F into '?'.
            byte[] buffer = new byte[length];
            await stream.ReadAsync(buffer, 0, length, ct);
            // The fixed-length fields are NUL-padded; the padding is trimmed here, as Trim() keeps it.
            return Encoding.ASCII.GetString(buffer).Trim(char.MinValue);
        }
    }
}
