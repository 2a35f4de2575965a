/*
 * Holds the description of one firmware image: an id, the hardware ids it applies to, and its
 * version, path, track and hash, all set once in the constructor and exposed through getter-only
 * properties.
 */
using System;
using System.Collections.Generic;

namespace CA.Core.Web.Firmware
{
    public class FirmwareInfo
    {
        /// <summary>
        /// Stores each argument as given, with no null or format checks, and keeps the caller's
        /// hardwareIds list itself rather than a copy.
        /// </summary>
        public FirmwareInfo(int id,
            IReadOnlyList<string> hardwareIds,
            string version,
            string path,
            string track,
            string hash)
        {
            Id = id;
            HardwareIds = hardwareIds;
            Version = version;
            Path = path;
            Track = track;
            Hash = hash;
        }

        public int Id { get; }
        public IReadOnlyList<string> HardwareIds { get; }
        public string Version { get; }
        public string Path { get; }
        public string Track { get; }
        public string Hash { get; }
    }
}
