/*
 * Gathers the license period, channel-count and stored key-name constants, together with two
 * helpers that read fields out of a license key string by position.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CA.Core.License
{
    public static class LicenseConstantValues
    {
        public static readonly TimeSpan SupportAlmostExpiredOffset = TimeSpan.FromDays(30);
        public const int DefaultLicenseExpiryYears = 1;
        public const int GracePeriodDays = 5;
        public const int DemoPeriodDays = 30;
        public const int NumberOfSupportedVideoChannels = 100;
        public const int NumberOfDemoVideoChannels = 100;

        public const string AcsKeyRange0 = "ACS0";
        public const string AcsKeyRange1 = "ACS1";
        public const string AcsKeyRange2 = "ACS2";
        public const string AcsKeyRange3 = "ACS3";
        public const string AcsKeyRange4 = "ACS4";

        public const string Acs2LicenseHasBeenImportedKeyName = "Acs2LicenseHasBeenImported";
        public const string Acs2LicensesHasBeenImportedTrueValue = "True";

        public const string KeyLicenseFormInfoKeyName = "LICENSE_FORM_INFO";
        public const string LicenseModeKeyName = "LICENSE_MODE";
        public const string DemoEndDateKeyName = "DEMO_END_DATE";
        public const string DemoHourCounterKeyName = "HOUR_COUNTER";
        
        public static string GetLicenseTypeIndicationInLicenseKey(string licenseKey)
        {
            // Returns the single character at index 3; a key starting with ACS1 gives "1". A key
            // shorter than four characters makes Substring throw ArgumentOutOfRangeException.
            return licenseKey.Substring(3,1);
        }

        public static int GetYearsOfSupport(string licenseKey)
        {
            Regex acsPattern = new Regex(@"(ACS[0-9]{4})-([0-9]+)-([0-9A-F]{4})-([0-9A-F]{4})-([0-9A-F]{6})", RegexOptions.Compiled);
            var match = acsPattern.Match(licenseKey);
            // Reads the first two digits of the second dash-separated group. For
            // ACS1234-0312-ABCD-ABCD-ABCDEF the group is 0312, which gives 3. If the key does not
            // match, or the group has fewer than two digits, Substring throws.
            int yearsOfSupport = Int32.Parse(match.Groups[2].Value.Substring(0, 2), CultureInfo.InvariantCulture);
            // An unset value (0) comes out as 1 year.
            return yearsOfSupport == 0 ? 1 : yearsOfSupport;
        }


    }
}
