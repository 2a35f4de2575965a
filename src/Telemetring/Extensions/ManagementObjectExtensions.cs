/*
 * Reads properties from System.Management objects without letting read errors escape, and provides
 * unit conversions for the values read. Each typed TryGet method forwards to one generic TryGet.
 * That method returns false with a default value when the property is null, missing or of another
 * type. A ushort array can also be read as text, and uint or ulong values can be divided down by
 * 2^20 or 2^30.
 */
using System;
using System.Management;

namespace CA.Core.Telemetring.Extensions
{
    public static class ManagementObjectExtensions
    {
        public static bool TryGetString(this ManagementBaseObject managementObject, string name, out string value)
        {
            return managementObject.TryGet(name, out value);
        }
        public static bool TryGetULong(this ManagementBaseObject managementObject, string name, out ulong value)
        {
            return managementObject.TryGet(name, out value);
        }
        public static bool TryGetBoolean(this ManagementBaseObject managementObject, string name, out bool value)
        {
            return managementObject.TryGet(name, out value);
        }
        public static bool TryGetUInt(this ManagementBaseObject managementObject, string name, out uint value)
        {
            return managementObject.TryGet(name, out value);
        }
        public static bool TryGetUShort(this ManagementBaseObject managementObject, string name, out ushort value)
        {
            return managementObject.TryGet(name, out value);
        }
        public static bool TryGetByte(this ManagementBaseObject managementObject, string name, out byte value)
        {
            return managementObject.TryGet(name, out value);
        }
        /// <summary>
        /// Builds the text one character per code and skips zero codes, so {72, 105, 0, 0} gives
        /// "Hi". A null property returns false with value left empty. A failed read, or a value
        /// that is not a ushort[], returns false with value set to null.
        /// </summary>
        public static bool TryGetUShortArrayAsString(this ManagementBaseObject managementObject, string name, out string value)
        {
            value = string.Empty;
            try
            {
                if (managementObject[name] == null)
                {
                    return false;
                }

                ushort[] arrayValues = (ushort[])managementObject[name];
                foreach (ushort characterCode in arrayValues)
                {
                    if (characterCode == 0)
                    {
                        continue;
                    }

                    value += ((char)characterCode).ToString();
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
        /// Integer division by 1024 * 1024 truncates, so 1,572,864 gives 1 and anything below
        /// 1,048,576 gives 0.
        /// </summary>
        public static uint ConvertToMegabytes(this uint value)
        {
            return value / 1048576;
        }

        public static uint ConvertToGigabytes(this uint value)
        {
            // Divides by 1024^3. Because uint tops out at 4,294,967,295, the result is at most 3.
            return value / 1073741824;
        }

        public static ulong ConvertToMegabytes(this ulong value)
        {
            return value / 1048576;
        }

        public static ulong ConvertToGigabytes(this ulong value)
        {
            return value / 1073741824;
        }

        /// <summary>
        /// The cast unboxes, so T must match the stored type exactly: reading a uint property
        /// through TryGetULong throws InvalidCastException, which is caught and returned as false.
        /// An unknown property name makes the indexer throw ManagementException, which is caught
        /// the same way.
        /// </summary>
        private static bool TryGet<T>(this ManagementBaseObject managementObject, string name, out T value)
        {
            try
            {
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
