using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace CA.Core.Telemetering.Extensions
{
    /// <summary>
    /// Management Object extension.
    /// </summary>
    public static class ManagementObjectExtensions
    {
        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as a string.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether string value is successfully retrieved.</returns>
        public static bool TryGetString(this ManagementBaseObject managementObject, string name, out string value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as an unsigned long integer.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether value is successfully retrieved.</returns>
        public static bool TryGetULong(this ManagementBaseObject managementObject, string name, out ulong value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as a boolean.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether boolean value is successfully retrieved.</returns>
        public static bool TryGetBoolean(this ManagementBaseObject managementObject, string name, out bool value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as an unsigned integer.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether value is successfully retrieved.</returns>
        public static bool TryGetUInt(this ManagementBaseObject managementObject, string name, out uint value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as an unsigned short integer.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether value is successfully retrieved.</returns>
        public static bool TryGetUShort(this ManagementBaseObject managementObject, string name, out ushort value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as an byte.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether value is successfully retrieved.</returns>
        public static bool TryGetByte(this ManagementBaseObject managementObject, string name, out byte value)
        {
            return managementObject.TryGet(name, out value);
        }

        /// <summary>
        /// Tries to retrieve a value corresponding to the name in the management object as an unsigned short array.
        /// </summary>
        /// <param name="managementObject">Management object.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <returns>A value indicating whether value is successfully retrieved.</returns>
        public static bool TryGetUShortArrayAsString(this ManagementBaseObject managementObject, string name, out string value)
        {
            // This starts empty so that characters can be appended. On failure the value becomes
            // null, and on a null property the value stays empty.
            value = string.Empty;

            try
            {
                // A missing property throws and is handled by the catch. A property that is
                // present but null returns false instead.
                if (managementObject[name] == null)
                {
                    return false;
                }

                // The cast throws for any type other than a ushort array, and that also ends in
                // the catch. Each element is taken as one UTF-16 code unit.
                foreach (var characterCode in (ushort[])managementObject[name])
                {
                    // Zero entries are skipped, so padding anywhere in the array is dropped and
                    // not kept as NUL characters.
                    if (characterCode != 0)
                    {
                        value += (char)characterCode;
                    }
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert an unsigned int to megabytes.
        /// </summary>
        /// <param name="value">Value in unsigned int bytes.</param>
        /// <returns>Value in megabytes as unsigned int.</returns>
        public static uint ConvertToMegabytes(this uint value)
        {
            // Integer division truncates. For example, 5,242,879 bytes gives 4 MB.
            return value / 1024 / 1024;
        }

        /// <summary>
        /// Convert an unsigned int to gigabytes.
        /// </summary>
        /// <param name="value">Value in unsigned int bytes.</param>
        /// <returns>Value in gigabytes as unsigned int.</returns>
        public static uint ConvertToGigabytes(this uint value)
        {
            // Any uint value below 1,073,741,824 gives 0, and the largest possible uint gives 3.
            return value / 1024 / 1024 / 1024;
        }

        /// <summary>
        /// Convert an unsigned long to megabytes.
        /// </summary>
        /// <param name="value">Value in unsigned long bytes.</param>
        /// <returns>Value in megabytes as unsigned long.</returns>
        public static ulong ConvertToMegabytes(this ulong value)
        {
            return value / 1024 / 1024;
        }

        /// <summary>
        /// Convert an unsigned long to gigabytes.
        /// </summary>
        /// <param name="value">Value in unsigned long bytes.</param>
        /// <returns>Value in gigabytes as unsigned long.</returns>
        public static ulong ConvertToGigabytes(this ulong value)
        {
            // This truncates. For example, 1,610,612,736 bytes (1.5 GiB) gives 1.
            return value / 1024 / 1024 / 1024;
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Setting out parameter is sufficient.")]
        private static bool TryGet<T>(this ManagementBaseObject managementObject, string name, out T value)
        {
            try
            {
                // The indexer is read twice, once for the null check and once for the cast.
                if (managementObject[name] == null)
                {
                    value = default;
                    return false;
                }

                value = (T)managementObject[name];
            }
            catch (Exception)
            {
                value = default;
                return false;
            }

            return true;
        }
    }
}
