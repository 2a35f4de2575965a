/*
 * Supplies the fixed option texts for company-size and industry choices, keeping them in private
 * arrays and handing out only copies.
 */
using System.Security.Cryptography;

#pragma warning disable 1591

namespace CA.Core.License
{
    public static class FormConstants
    {
        /// <summary>
        /// Ordered from smallest to largest, each text carrying its employee range, so callers that
        /// keep the array order show the sizes ascending.
        /// </summary>
        private static readonly string[] companySizes = new[]
                                                            {
                                                                "Home (0)", "Very small (1-20)", "Small (21-100)",
                                                                "Medium (101-1000)", "Enterprise (1001 +)"
                                                            };

        /// <summary>
        /// Industry names in the order callers receive them, with Other last.
        /// </summary>
        private static readonly string[] industries = new[]
                                                           {
                                                               "Banking and Finance", 
                                                               "Casino/Gaming", 
                                                               "City Surveillance",
                                                               "Commercial",
                                                               "Critical Infrastructure", 
                                                               "Education", 
                                                               "Government", 
                                                               "Healthcare",
                                                               "Hotel/Tourism/Restaurants", 
                                                               "Industrial", 
                                                               "Military", 
                                                               "Prisons/Correction centers",
                                                               "Retail", 
                                                               "Stadiums/Venues", 
                                                               "Transportation",
                                                               "Other"
                                                           };

        public static string[] GetCompanySizes()
        {
            // Returns a fresh shallow copy on each call, so a caller that edits or reorders its
            // array cannot change what later callers receive. Strings are immutable, so copying
            // the array is enough.
            return (string[]) companySizes.Clone();
        }

        public static string[] GetIndustries()
        {
            // Follows the same copy rule as GetCompanySizes, so the shared industries array is
            // never exposed.
            return (string[]) industries.Clone();
        }

    }



}
