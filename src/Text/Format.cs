using System.Globalization;
using System.Net;
using System.Text;
using Telvonex.Core.Contracts;
using CA.Core.Text;
using JetBrains.Annotations;

namespace CA.Core.Text
{
    /// <summary>
    /// This utility class contains helper functions for formatting complex to string conversions and other string formatting that is not
    /// built into the framework.
    /// Formatting here is always done with culture invariant settings.
    /// </summary>
    public static class Format
    {
        /// <summary>
        /// Formats the string by replacing 1 or more format items in the string with the string repesentation of the corresponding
        /// argument.
        /// If no arguments are given, the formatString is returned as it is.
        /// This formatting is done using the invariant culture.
        /// </summary>
        /// <param name="formatText">Format string.</param>
        /// <param name="args">A list of 0 or more arguments used to build the format items in the format string.</param>
        /// <returns>Formatted string.</returns>
        [StringFormatMethod("formatText")]
        public static string Text(string formatText, params object[] args)
        {
            // With no arguments the text is returned unformatted, so literal braces survive.
            if (args.Any())
            {
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, formatText, args);
                }
                catch (FormatException e)
                {
                    // A malformed format string becomes an assertion failure that includes the
                    // text, not a bare FormatException.
                    throw Asserter.FailException("Error when formatting string \"{0}\": {1}", formatText, e);
                }
            }

            return formatText;
        }

        /// <summary>
        /// Formats a list of values as: (value1,value2,...,valueN).
        /// </summary>
        /// <typeparam name="T">The type of value.</typeparam>
        /// <param name="values">List of values.</param>
        /// <returns>The list of values as string.</returns>
        public static string List<T>(IEnumerable<T> values)
        {
            // A null list is shown as empty parentheses instead of throwing.
            if (values == null)
            {
                return "()";
            }

            return "(" + string.Join(",", values.Select(value => Txt.I($"{value}"))) + ")";
        }

        public static string Values(params object[] args)
        {
            return "{" + string.Join(",", args.Select(value => Txt.I($"{value}"))) + "}";
        }

        /// <summary>
        /// Pairs are written only where the name is non-null; a null value prints as empty, so
        /// name1 "a" with null gives "{a=}".
        /// </summary>
        public static string NamedValues(string name1, object value1, string name2 = null, object value2 = null,
            string name3 = null, object value3 = null, string name4 = null, object value4 = null,
            string name5 = null, object value5 = null)
        {
            string result = "{";
            if (name1 != null)
            {
                result += name1 + "=" + Txt.I($"{value1}");
            }

            if (name2 != null)
            {
                result += "," + name2 + "=" + Txt.I($"{value2}");
            }

            if (name3 != null)
            {
                result += "," + name3 + "=" + Txt.I($"{value3}");
            }

            if (name4 != null)
            {
                result += "," + name4 + "=" + Txt.I($"{value4}");
            }

            if (name5 != null)
            {
                result += "," + name5 + "=" + Txt.I($"{value5}");
            }

            return result + "}";
        }

        public static string NamedValues(Dictionary<string, object> keyValuePairs)
        {
            // Pairs are formatted in the dictionary's enumeration order and joined by ", ", unlike
            // the "," used in the overload above.
            var strings =keyValuePairs.Select(pair => Txt.I($"{pair.Key}={pair.Value}"));

            return Txt.I($"{{{string.Join(", ", strings)}}}");
        }

        public static string? EncodeFromUtf8ToUnicode(this string? value)
        {
            if (value == null)
            {
                return null;
            }

            var result = new StringBuilder();

            // Existing entities are decoded first so already-encoded input is not encoded twice.
            var s = WebUtility.HtmlDecode(value);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Each UTF-16 unit above ASCII, and each markup character '<', '>' or '&', becomes a
                // decimal entity; for example 'é' becomes "&#233;". Surrogate pairs are written as
                // two separate entities.
                if (c > 127 || c == '<' || c == '>' || c == '&')
                {
                    result.Append("&#");
                    result.Append(((int)c).ToString(CultureInfo.InvariantCulture));
                    result.Append(';');
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Decodes HTML entities and normalizes to Unicode form C.
        /// </summary>
        public static string? EncodeFromUnicodeToUtf8(this string? value) => value != null ? WebUtility.HtmlDecode(value).Normalize() : null;
    }
}
