using System;
using Microsoft.Win32;

namespace CA.Core.ConfigurationSheets
{
    /// <summary>
    /// Util
    /// </summary>
    public static class ConfigurationSheetUtilities
    {
        /// <summary>None value</summary>
        public static readonly string NoneValue = "None";

        /// <summary>No value</summary>
        public static readonly string NoValue = "No";

        /// <summary>Yes Value</summary>
        public static readonly string YesValue = "Yes";

        /// <summary>Not applicable value</summary>
        public static readonly string NotApplicableValue = "N/A";

        /// <summary>Not supported value</summary>
        public static readonly string NotSupportedValue = "Not supported";

        /// <summary>Error value</summary>
        public static readonly string ErrorValue = "Error";

        /// <summary>Unknown value</summary>
        public static readonly string UnknownValue = "Unknown";

        /// <summary>
        /// Convert bool to Yes or No
        /// </summary>
        public static string BoolToYesNo(bool value)
        {
            // Uses the shared Yes and No strings so every section renders booleans the same way.
            return value ? YesValue : NoValue;
        }

        /// <summary>
        /// Gets the DirectX version from the registry (if its available).
        /// </summary>
        /// <returns>A string with the version or 'None' if DirectX is not found in the registry.</returns>
        public static string GetDirectXVersion()
        {
            // The key is opened read-only and disposed on exit; a missing key yields "None".
            using (var directXKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DirectX"))
            {
                if (directXKey == null)
                {
                    return NoneValue;
                }

                // If the key exists but has no Version value, this returns null rather than
                // "None", and a non-string value makes the cast throw.
                return (string)directXKey.GetValue("Version");
            }
        }
    }
}
