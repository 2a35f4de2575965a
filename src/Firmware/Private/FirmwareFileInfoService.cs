namespace CA.Core.Firmware.Private
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// The firmware file info service.
    /// </summary>
    public class FirmwareFileInfoService : IFirmwareFileInfoService
    {
        /// <summary>
        /// The last 24 bytes of a firmware file are an 8-byte hardware id field followed by a
        /// 16-byte checksum; the id is read from the start of that tail.
        /// </summary>
        private const int FirmwareChecksumLength = 16;
        private const int HardwareIdLength = 8;
        private const int FirmwareTailLength = FirmwareChecksumLength + HardwareIdLength;

        /// <summary>
        /// Takes everything after the second dash-delimited field of an "id-..." value as the
        /// version, so "id-x-1.2.3-45" yields "1.2.3-45".
        /// </summary>
        private static readonly Regex PartNumberAndVersionRegExp = new Regex(
            @"id-[^""-]*-(?<version>[^""]*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        private const RegexOptions JffsidRegexOptions = RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private static readonly Regex JffsidRegExp = new Regex("JFFSID=\"(?<value>[^\"]+)\"", JffsidRegexOptions);

        /// <summary>
        /// Matches a dotted numeric version followed by a dash and a build number, such as
        /// "5.60.1-12", capturing only "5.60.1".
        /// </summary>
        private static readonly Regex OfficialVersionWithBuildNumberRegExp = new Regex(
            @"(?<version>^[0-9]+([.][0-9]+)+)[-][0-9]+$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Each read covers 1 MiB; a JFFSID value split across two reads is still found because the
        /// previous chunk is prepended before matching.
        /// </summary>
        private const int DataCheckSize = 1024 * 1024; // Chunk size for reading files in blocks

        /// <summary>
        /// Extracts hardware id(s) from a firmware file.
        /// </summary>
        /// <param name="sourceStream">The stream with the complete firmware file.</param>
        /// <returns>A <see cref="Task"/> tracking the operation.</returns>
        public Task<IList<HardwareId>> ExractHardwareIdsAsync(Stream sourceStream)
        {
            return Task.Run(() => ExtractHardwareIdsInternal(sourceStream));
        }

        /// <summary>
        /// Extract software version from a firmware file.
        /// </summary>
        /// <param name="sourceStream">The stream with the complete firmware file.</param>
        /// <returns>A <see cref="Task"/> tracking the operation.</returns>
        public Task<SoftwareVersion> ExtractVersionAsync(Stream sourceStream)
        {
            return Task.Run(() => ExtractVersionInternal(sourceStream));
        }

        /// <summary>
        /// The stream must be seekable and is left positioned just past the hardware id field.
        /// </summary>
        private static IList<HardwareId> ExtractHardwareIdsInternal(Stream sourceStream)
        {
            Parameter.Requires(sourceStream.CanSeek);

            if (sourceStream.Length < FirmwareTailLength)
            {
                throw new UnrecognizedFormatException("Not enough content to locate identifier.");
            }

            // Seeks to the start of the 24-byte tail, so the checksum bytes are never read.
            sourceStream.Position = sourceStream.Length - FirmwareTailLength;
            var buffer = new byte[HardwareIdLength];
            sourceStream.Read(buffer, 0, HardwareIdLength);
            var hardwareIdString = Encoding.ASCII.GetString(buffer);

            // The field is NUL-padded and may hold several ids separated by colons; empty entries
            // such as "A1:" are dropped, so the list is never empty on return.
            var hardwareIds = hardwareIdString.Trim(char.MinValue).Trim().Split(':').Where(id => !string.IsNullOrEmpty(id)).Select(id => new HardwareId(id.Trim())).ToList();

            if (hardwareIds.Count == 0)
            {
                throw new UnrecognizedFormatException("No hardware identifier found in file.");
            }

            return hardwareIds;
        }

        /// <summary>
        /// Scans the whole stream from position zero; returns at once on the first fully numeric
        /// version, otherwise collects distinct candidates.
        /// </summary>
        private static SoftwareVersion ExtractVersionInternal(Stream sourceStream)
        {
            Parameter.Requires(sourceStream.CanSeek);

            var checkChunk = new byte[DataCheckSize];
            var previousChunkText = string.Empty;

            sourceStream.Position = 0;
            IList<SoftwareVersion> extractedVersions = new List<SoftwareVersion>();
            // Only the bytes of this read are decoded, so a short final read leaves out the stale
            // bytes from the previous chunk.
            int read;
            while ((read = sourceStream.Read(checkChunk, 0, DataCheckSize)) != 0)
            {
                var dataBuffer = Encoding.ASCII.GetString(checkChunk, 0, read);
                // Matching the previous chunk plus the current one finds a value that straddles a
                // boundary, but the matches in the earlier chunk are found again on the next
                // pass; the duplicate check below keeps each once.
                foreach (Match versionMatch in JffsidRegExp.Matches(previousChunkText + dataBuffer))
                {
                    var versionText = versionMatch.Groups["value"].Value;
                    var officalVersionMatch = PartNumberAndVersionRegExp.Match(versionText);
                    if (officalVersionMatch.Success)
                    {
                        versionText = RemoveBuildNumberIfOfficialVersion(officalVersionMatch.Groups["version"].Value);
                    }

                    var newVersion = new SoftwareVersion(versionText);

                    Version numericVersion;

                    // A value like "1.2.3" ends the scan immediately, ahead of any non-numeric
                    // candidates collected so far.
                    if (Version.TryParse(versionText, out numericVersion))
                    {
                        return newVersion; // We have a fully numeric candidate
                    }

                    if (!extractedVersions.Contains(newVersion))
                    {
                        if (officalVersionMatch.Success)
                        {
                            // Candidates matched by the "id-" pattern go to the front so they win
                            // over plain JFFSID values when no numeric version exists.
                            extractedVersions.Insert(0, newVersion);
                        }
                        else
                        {
                            extractedVersions.Add(newVersion);
                        }
                    }
                }

                previousChunkText = dataBuffer;
            }

            if (extractedVersions.Any())
            {
                if (extractedVersions.Count > 1)
                {
                    Log.Warn("Firmware file has multiple different versions numbers: {0}", string.Join(", ", extractedVersions));
                }

                return extractedVersions.First(); // Take first in queue, which is the official version if it exists
            }

            throw new UnrecognizedFormatException("End of file without finding version identifier.");
        }

        /// <summary>
        /// Leaves the text unchanged unless it is numeric dots plus a trailing "-build" suffix.
        /// </summary>
        private static string RemoveBuildNumberIfOfficialVersion(string versionText)
        {
            var match = OfficialVersionWithBuildNumberRegExp.Match(versionText);
            if (!match.Success)
            {
                return versionText;
            }

            return match.Groups["version"].Value;
        }
    }
}
