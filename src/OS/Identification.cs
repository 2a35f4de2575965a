using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Telvonex.Core.Logging;

namespace CA.Core.OS
{
    /// <summary>
    /// Identifies this machine. The values are read from the machine each time the process starts,
    /// so they stay the same from run to run. On Windows they come from the machine GUID of the
    /// registry and the serial number of the system volume; where those are not there (Mono on
    /// Linux) they come from the machine id file of the system.
    /// </summary>
    public static class Identification
    {
        private const string CryptographyKeyPath = @"SOFTWARE\Microsoft\Cryptography";
        private const string MachineGuidValueName = "MachineGuid";
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        private static readonly Lazy<string> machineIdentifier = new Lazy<string>(ReadMachineIdentifier);
        private static readonly Lazy<uint> volumeSerial = new Lazy<uint>(ReadVolumeSerial);

        /// <summary>
        /// Gets the identifier of this machine (lower case, no braces).
        /// </summary>
        public static string MachineIdentifier => machineIdentifier.Value;

        /// <summary>
        /// Gets the older identifier of this machine: the serial number of the system volume as
        /// eight hex digits. Kept because data encrypted with it must stay readable.
        /// </summary>
        public static string DeprecatedMachineIdentifier => GetVolumeSerial().ToString("X8", CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the serial number of the system volume. Where the system has no volume serial
        /// number to give, the first 32 bits of the machine identifier stand for it.
        /// </summary>
        public static uint GetVolumeSerial() => volumeSerial.Value;

        private static string ReadMachineIdentifier()
        {
            var machineGuid = ReadMachineGuid();
            if (!string.IsNullOrWhiteSpace(machineGuid))
            {
                return machineGuid.Trim().Trim('{', '}').ToLowerInvariant();
            }

            foreach (var path in MachineIdFiles)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        var machineId = File.ReadAllText(path).Trim();
                        if (machineId.Length > 0)
                        {
                            return machineId.ToLowerInvariant();
                        }
                    }
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    Log.Warn($"Unable to read the machine id from {path}: {e.Message}");
                }
            }

            Log.Warn("No machine identifier found; using the machine name.");
            return Environment.MachineName.ToLowerInvariant();
        }

        private static string ReadMachineGuid()
        {
            try
            {
                // The machine GUID is kept in the 64-bit view of the registry.
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
                using var key = baseKey.OpenSubKey(CryptographyKeyPath);
                return key?.GetValue(MachineGuidValueName) as string;
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Debug($"Unable to read the machine GUID: {e.Message}");
                return null;
            }
        }

        private static uint ReadVolumeSerial()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var systemRoot = Path.GetPathRoot(Environment.SystemDirectory);
                if (NativeMethods.GetVolumeInformation(systemRoot, null, 0, out var serialNumber, out _, out _, null, 0))
                {
                    return serialNumber;
                }

                Log.Warn($"Unable to read the serial number of volume {systemRoot}. Win32 error: {Marshal.GetLastWin32Error()}");
            }

            var hex = MachineIdentifier.Replace("-", string.Empty);
            return hex.Length >= 8 && uint.TryParse(hex.Substring(0, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var serial)
                ? serial
                : Security.Cryptography.Crc32.ComputeCrc32(hex);
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetVolumeInformation(
                string rootPathName,
                System.Text.StringBuilder volumeNameBuffer,
                int volumeNameSize,
                out uint volumeSerialNumber,
                out uint maximumComponentLength,
                out uint fileSystemFlags,
                System.Text.StringBuilder fileSystemNameBuffer,
                int fileSystemNameSize);
        }
    }
}
