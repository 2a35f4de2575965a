/*
 * Adds string extension methods in the System namespace that take a StringComparison, plus methods
 * that compare single characters ordinally. Replace splices in matches one at a time, and the
 * Contains overloads validate their arguments and then test whether IndexOf finds a match.
 * GetHashCode picks the StringComparer that matches the comparison type.
 */
namespace System
{
    public static class StringExtension
    {
        /// <summary>
        /// Throws on a null or empty oldValue, since an empty match would be found at every
        /// position. A null newValue removes the matches. Matching uses comparisonType, so with
        /// OrdinalIgnoreCase "AB" also replaces "ab".
        /// </summary>
        public static string Replace(this string fullOriginalString, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (oldValue == null)
            {
                throw new ArgumentNullException(nameof(oldValue), "String cannot be null.");
            }
            if (oldValue.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
            }

            if (newValue == null)
            {
                newValue = string.Empty;
            }

            int offset = 0;

            while (true)
            {
                int pos = fullOriginalString.IndexOf(oldValue, offset, comparisonType);

                if (pos == -1)
                {
                    break;
                }
                fullOriginalString =
                    fullOriginalString.Substring(0, pos)
                    + newValue +
                    fullOriginalString.Substring(pos + oldValue.Length);

                // Searching resumes after the inserted text, so a newValue that contains oldValue
                // is not matched again. Replacing "a" with "aa" in "aaa" finds matches at 0, 2 and
                // 4 and gives "aaaaaa", and then the search from 6 finds nothing.
                offset = pos + newValue.Length;
            }

            return fullOriginalString;
        }


        /// <summary>
        /// Picks the StringComparer for the comparison type, so strings that are equal under it
        /// hash alike, for example "A" and "a" under OrdinalIgnoreCase. Any value outside the six
        /// cases throws.
        /// </summary>
        public static int GetHashCode(this string str, StringComparison comparisonType)
        {
            if (str == null)
            {
                throw new NullReferenceException(nameof(str));
            }
            switch (comparisonType)
            {
                case StringComparison.CurrentCulture:
                    return StringComparer.CurrentCulture.GetHashCode(str);
                case StringComparison.CurrentCultureIgnoreCase:
                    return StringComparer.CurrentCultureIgnoreCase.GetHashCode(str);
                case StringComparison.InvariantCulture:
                    return StringComparer.InvariantCulture.GetHashCode(str);
                case StringComparison.InvariantCultureIgnoreCase:
                    return StringComparer.InvariantCultureIgnoreCase.GetHashCode(str);
                case StringComparison.Ordinal:
                    return StringComparer.Ordinal.GetHashCode(str);
                case StringComparison.OrdinalIgnoreCase:
                    return StringComparer.OrdinalIgnoreCase.GetHashCode(str);
                default:
                    throw new ArgumentException("Unsupported comparison type.",nameof(comparisonType));
            }
        }

        /// <summary>
        /// Converts the char to a one-character string so that the string IndexOf overload taking a
        /// comparison can be used.
        /// </summary>
        public static int IndexOf(this string str, char value, StringComparison comparisonType)
        {
            return str.IndexOf(value.ToString(), comparisonType);
        }

        /// <summary>
        /// Basically <see cref="string.Contains(string)"/> with StringComparison argument.
        /// </summary>
        public static bool Contains(this string str, char? value, StringComparison comparisonType)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "value cannot be null.");
            }

            // Rejects values cast from integers that are not members of StringComparison.
            if (!Enum.IsDefined(typeof(StringComparison), comparisonType))
            {
                throw new ArgumentException($"{nameof(comparisonType)} is not a member of StringComparison", nameof(comparisonType));
            }

            return str.IndexOf(value.ToString(), comparisonType) >= 0;
        }

        /// <summary>
        /// Basically <see cref="string.Contains(string)"/> with StringComparison argument.
        /// </summary>
        public static bool Contains(this string s, char c, StringComparison comparisonType)
        {
            // Forwards to the string overload, so the same checks apply.
            return Contains(s, c.ToString(), comparisonType);
        }

       
        /// <summary>
        /// Basically <see cref="string.Contains(string)"/> with StringComparison argument.
        /// </summary>
        public static bool Contains(this string str, string substring, StringComparison comp)
        {
            if (substring == null)
            {
                throw new ArgumentNullException(nameof(substring), "substring cannot be null.");
            }

            if (!Enum.IsDefined(typeof(StringComparison), comp))
            {
                throw new ArgumentException($"{nameof(comp)} is not a member of StringComparison", nameof(comp));
            }

            // An empty substring is found at index 0, so it returns true.
            return str.IndexOf(substring, comp) >= 0;
        }

        /// <summary>
        /// Uses ordinal comparison; an empty string returns false.
        /// </summary>
        public static bool StartsWith(this string s, char c)
        {
            return s.StartsWith(c.ToString(), StringComparison.Ordinal);
        }

        public static bool EndsWith(this string s, char c)
        {
            return s.EndsWith(c.ToString(), StringComparison.Ordinal);
        }

    }
}
