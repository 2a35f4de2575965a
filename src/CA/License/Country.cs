/*
 * Holds a fixed list of countries, built on demand, in which each entry pairs a short numeric code
 * with a display name. Callers can look up a name by its code or test whether a name matches the
 * one held in UsaName. A Country's identity is its code alone: Equals and GetHashCode use only
 * Code, while CompareTo can order by code or by current-culture name. CountryComparer wraps that
 * two-way CompareTo so List.Sort can use it. CountryList builds and sorts its list by name on the
 * first read of Countries, under a lock, and every lookup goes through that property.
 */
using System;
using System.Collections.Generic;

// ReSharper disable RedundantStringFormatCall

#pragma warning disable 1591

namespace CA.Core.License
{
    /// <summary>
    /// A value object whose identity is Code. Name is used for display and for name ordering but
    /// plays no part in equality or hashing, so two instances with the same code and different
    /// names are equal.
    /// </summary>
    public class Country
    {
        /// <summary>
        /// Stores both values as given without checking them. A null name is kept, and
        /// String.Compare in CompareTo orders null before any string.
        /// </summary>
        public Country(short code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// The private setters make both properties read-only outside the class, so an instance's
        /// code and hash stay fixed once it is built.
        /// </summary>
        public short Code { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Accepts two kinds of argument as possibly equal: another Country, or a boxed short.
        /// Anything else, including null, is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // This is an exact type check, so an instance of a class derived from Country never
            // equals a Country, even when the codes match.
            if(obj.GetType().Equals(typeof(Country)))
            {
                return Code.Equals(((Country)obj).Code);
            }

            // A boxed short is compared directly with Code. For code 198,
            // country.Equals((short)198) is true, but country.Equals(198) is false, because the
            // literal boxes as an int and fails this type check.
            if (obj.GetType().Equals(typeof(short)))
            {
                return Code.Equals((short)obj);    
            }

            return false;
        }

        /// <summary>
        /// Hashes on Code only, which matches Equals, so a Country works as a dictionary key or set
        /// member as long as codes are unique.
        /// </summary>
        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        /// <summary>
        /// Returns a negative, zero or positive number in the IComparable manner, ordered by the
        /// chosen key. A null argument raises ArgumentNullException before any comparison is made.
        /// </summary>
        public int CompareTo(Country country, CountryComparisonPossibility comparisonType)
        {
            if (country == null)
            {
                throw new ArgumentNullException("country");
            }

            switch (comparisonType)
            {
                case CountryComparisonPossibility.Code:
                    // Code ordering is numeric, so code 35 sorts before code 198 whatever their
                    // names are.
                    return Code.CompareTo(country.Code);

                // Name, and any other value of the enum, falls through to a current-culture name
                // comparison. The resulting order can therefore differ between machines with
                // different culture settings, most visibly for names with accents or marks.
                case CountryComparisonPossibility.Name:
                default:
                    return String.Compare(Name, country.Name, StringComparison.CurrentCulture);
            }
        }
    }

    /// <summary>
    /// Adapts Country.CompareTo to IComparer so a list can be sorted by code or by name. Set
    /// ComparisonType before sorting; until then it holds the enum's zero value.
    /// </summary>
    public class CountryComparer : IComparer<Country>
    {
        private CountryComparisonPossibility comparisonType;

        public CountryComparisonPossibility ComparisonType
        {
            get { return comparisonType; }
            set { comparisonType = value; }
        }

        /// <summary>
        /// Calls CompareTo on x, so x must not be null. A null y makes CompareTo throw
        /// ArgumentNullException.
        /// </summary>
        public int Compare(Country x, Country y)
        {
            return x.CompareTo(y, this.ComparisonType);
        }
    }

    /// <summary>
    /// Owns the single shared country list and the lookups over it. Every member reads the list
    /// through Countries, so any first call also builds it.
    /// </summary>
    public static class CountryList
    {
        /// <summary>
        /// Stays null until the first read of Countries; from then on it holds the sorted list for
        /// the life of the process.
        /// </summary>
        private static List<Country> countries = null;
        /// <summary>
        /// Lock object guarding the null check and the first build, so two threads reading
        /// Countries at the same moment cannot both build the list.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Used both by the entry for code 198 and by IsAmericaSelected, so the stored name and the
        /// test always agree; changing this value changes both.
        /// </summary>
        public const string UsaName = "United States of America";

        /// <summary>
        /// Returns the same List instance on every call, not a copy. Any change a caller makes
        /// through the IList is therefore seen by every later caller and by the lookups below.
        /// </summary>
        public static IList<Country> Countries
        {
            get
            {
                // The lock covers only the check, the build and the return; callers enumerate the
                // list after the lock has been released.
                lock(syncRoot)
                {
                    if (countries == null)
                    {
                        // Codes are assigned 1 to 210 in the order written here, but the list is
                        // re-sorted by name just below, so a list position cannot be used as a
                        // code, nor a code as a position.
                        countries = new List<Country>
                        {
                            new Country(1, "Afghanistan"),
                            new Country(2, "Albania"),
                            new Country(3, "Algeria"),
                            new Country(4, "Andorra"),
                            new Country(5, "Angola"),
                            new Country(6, "Anguilla"),
                            new Country(7, "Antigua and Barbuda"),
                            new Country(8, "Argentina"),
                            new Country(9, "Armenia"),
                            new Country(10, "Aruba"),
                            new Country(11, "Australia"),
                            new Country(12, "Austria"),
                            new Country(13, "Azerbaijan"),
                            new Country(14, "Bahamas"),
                            new Country(15, "Bahrain"),
                            new Country(16, "Bangladesh"),
                            new Country(17, "Barbados"),
                            new Country(18, "Belarus"),
                            new Country(19, "Belgium"),
                            new Country(20, "Belize"),
                            new Country(21, "Benin"),
                            new Country(22, "Bermuda"),
                            new Country(23, "Bhutan"),
                            new Country(24, "Bolivia"),
                            new Country(25, "Bosnia and Herzegowina"),
                            new Country(26, "Botswana"),
                            new Country(27, "Brazil"),
                            new Country(28, "Brunei"),
                            new Country(29, "Bulgaria"),
                            new Country(30, "Burkina Faso"),
                            new Country(31, "Burma"),
                            new Country(32, "Burundi"),
                            new Country(33, "Cambodia"),
                            new Country(34, "Cameroon"),
                            new Country(35, "Canada"),
                            new Country(36, "Cape Verde"),
                            new Country(37, "Cayman Islands"),
                            new Country(38, "Central African Republic"),
                            new Country(39, "Chad"),
                            new Country(40, "Chile"),
                            new Country(41, "China"),
                            new Country(42, "Colombia"),
                            new Country(43, "Comoros"),
                            new Country(44, "Congo"),
                            new Country(45, "Cook Island"),
                            new Country(46, "Costa Rica"),
                            new Country(47, "Croatia (Hrvatska)"),
                            new Country(48, "Cuba"),
                            new Country(49, "Cyprus"),
                            new Country(50, "Czech Republic"),
                            new Country(51, "Côte d´Ivoire"),
                            new Country(52, "Denmark"),
                            new Country(53, "Djibouti"),
                            new Country(54, "Dominica"),
                            new Country(55, "Dominican Republic"),
                            new Country(56, "Ecuador"),
                            new Country(57, "Egypt"),
                            new Country(58, "El Salvador"),
                            new Country(59, "Equatorial Guinea"),
                            new Country(60, "Eritrea"),
                            new Country(61, "Estonia"),
                            new Country(62, "Ethiopia"),
                            new Country(63, "Fiji"),
                            new Country(64, "Finland"),
                            new Country(65, "France"),
                            new Country(66, "French Guayana"),
                            new Country(67, "French Polynesia"),
                            new Country(68, "Gabon"),
                            new Country(69, "Gambia"),
                            new Country(70, "Georgia"),
                            new Country(71, "Germany"),
                            new Country(72, "Ghana"),
                            new Country(73, "Gibraltar"),
                            new Country(74, "Greece"),
                            new Country(75, "Grenada"),
                            new Country(76, "Guam"),
                            new Country(77, "Guatemala"),
                            new Country(78, "Guinea"),
                            new Country(79, "Guinea-Bissau"),
                            new Country(80, "Guyana"),
                            new Country(81, "Haiti"),
                            new Country(82, "Honduras"),
                            new Country(83, "Hong Kong"),
                            new Country(84, "Hungary"),
                            new Country(85, "Iceland"),
                            new Country(86, "India"),
                            new Country(87, "Indonesia"),
                            new Country(88, "Iran"),
                            new Country(89, "Iraq"),
                            new Country(90, "Ireland"),
                            new Country(91, "Israel"),
                            new Country(92, "Italy"),
                            new Country(93, "Jamaica"),
                            new Country(94, "Japan"),
                            new Country(95, "Jordan"),
                            new Country(96, "Kazakhstan"),
                            new Country(97, "Kenya"),
                            new Country(98, "Kiribati"),
                            new Country(99, "Kuwait"),
                            new Country(100, "Kyrgystan"),
                            new Country(101, "Laos"),
                            new Country(102, "Latvia"),
                            new Country(103, "Lebanon"),
                            new Country(104, "Lesotho"),
                            new Country(105, "Liberia"),
                            new Country(106, "Libya"),
                            new Country(107, "Liechtenstein"),
                            new Country(108, "Lithuania"),
                            new Country(109, "Luxembourg"),
                            new Country(110, "Macedonia"),
                            new Country(111, "Madagascar"),
                            new Country(112, "Malawi"),
                            new Country(113, "Malaysia"),
                            new Country(114, "Maldives"),
                            new Country(115, "Mali"),
                            new Country(116, "Malta"),
                            new Country(117, "Marshall Islands"),
                            new Country(118, "Martinique"),
                            new Country(119, "Mauritania"),
                            new Country(120, "Mauritius"),
                            new Country(121, "Mexico"),
                            new Country(122, "Micronesia"),
                            new Country(123, "Moldova"),
                            new Country(124, "Monaco"),
                            new Country(125, "Mongolia"),
                            new Country(126, "Montenegro"),
                            new Country(127, "Morocco"),
                            new Country(128, "Mozambique"),
                            new Country(129, "Namibia"),
                            new Country(130, "Nauru"),
                            new Country(131, "Nepal"),
                            new Country(132, "Netherland Antilles"),
                            new Country(133, "Netherlands"),
                            new Country(134, "New Caledonia"),
                            new Country(135, "New Zealand"),
                            new Country(136, "Nicaragua"),
                            new Country(137, "Niger"),
                            new Country(138, "Nigeria"),
                            new Country(139, "North Korea"),
                            new Country(140, "Norway"),
                            new Country(141, "Oman"),
                            new Country(142, "Pakistan"),
                            new Country(143, "Palau"),
                            new Country(144, "Palestine"),
                            new Country(145, "Panama"),
                            new Country(146, "Papua New Guinea"),
                            new Country(147, "Paraguay"),
                            new Country(148, "Peru"),
                            new Country(149, "Philippines"),
                            new Country(150, "Poland"),
                            new Country(151, "Portugal"),
                            new Country(152, "Puerto Rico"),
                            new Country(153, "Qatar"),
                            new Country(154, "Romania"),
                            new Country(155, "Russian Federation"),
                            new Country(156, "Rwanda"),
                            new Country(157, "São Tomé and Príncipe"),
                            new Country(158, "Saint Lucia"),
                            new Country(159, "Samoa"),
                            new Country(160, "San Marino"),
                            new Country(161, "Saudi Arabia"),
                            new Country(162, "Senegal"),
                            new Country(163, "Serbia"),
                            new Country(164, "Seychelles"),
                            new Country(165, "Sierra Leone"),
                            new Country(166, "Singapore"),
                            new Country(167, "Slovakia"),
                            new Country(168, "Slovenia"),
                            new Country(169, "Solomon Islands"),
                            new Country(170, "Somalia"),
                            new Country(171, "South Africa"),
                            new Country(172, "South Korea"),
                            new Country(173, "Spain"),
                            new Country(174, "Sri Lanka"),
                            new Country(175, "St Kitts and Nevis"),
                            new Country(176, "St Vincent and the Grenadines"),
                            new Country(177, "Sudan"),
                            new Country(178, "Suriname"),
                            new Country(179, "Swaziland"),
                            new Country(180, "Sweden"),
                            new Country(181, "Switzerland"),
                            new Country(182, "Syria"),
                            new Country(183, "Taiwan"),
                            new Country(184, "Tajikistan"),
                            new Country(185, "Tanzania"),
                            new Country(186, "Thailand"),
                            new Country(187, "Togo"),
                            new Country(188, "Tonga"),
                            new Country(189, "Trinidad and Tobago"),
                            new Country(190, "Tunisia"),
                            new Country(191, "Turkey"),
                            new Country(192, "Turkmenistan"),
                            new Country(193, "Tuvalu"),
                            new Country(194, "Uganda"),
                            new Country(195, "Ukraine"),
                            new Country(196, "United Arab Emirates"),
                            new Country(197, "United Kingdom"),
                            new Country(198, UsaName),
                            new Country(199, "Uruguay"),
                            new Country(200, "Uzbekistan"),
                            new Country(201, "Vanuatu"),
                            new Country(202, "Vatican City"),
                            new Country(203, "Venezuela"),
                            new Country(204, "Vietnam"),
                            new Country(205, "Virgin Islands"),
                            new Country(206, "Western Sahara"),
                            new Country(207, "Yemen"),
                            new Country(208, "Zaire"),
                            new Country(209, "Zambia"),
                            new Country(210, "Zimbabwe")
                        };

                        // Name order uses the current culture, so entries such as Côte d´Ivoire or
                        // São Tomé and Príncipe may end up in a different place from where they
                        // appear above.
                        var comparer = new CountryComparer { ComparisonType = CountryComparisonPossibility.Name};
                        countries.Sort(comparer);
                    }

                    return countries;
                }
            }
        }

        /// <summary>
        /// Searches the list in order and returns the name of the first matching code, or null when
        /// none matches. The int argument is compared with the short Code after widening, so any
        /// value outside 1 to 210, including values beyond the short range, returns null.
        /// </summary>
        public static string GetCountryByCode(int code)
        {
            foreach (var country in Countries)
            {
                if(country.Code == code)
                {
                    return country.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a country by an exact, case-sensitive, ordinal name match and returns it, or null
        /// when none matches. It reads through Countries, so it can trigger the first build.
        /// </summary>
        private static Country GetCountry(string name)
        {
            foreach (var country in Countries)
            {
                if (country.Name.Equals(name))
                {
                    return country;
                }
            }

            return null;
        }

        /// <summary>
        /// True only for an exact, case-sensitive match with UsaName. The argument must not be
        /// null, because Equals is called on it.
        /// </summary>
        public static bool IsAmericaSelected(string name)
        {
            return name.Equals(UsaName);
        }
    }
}
