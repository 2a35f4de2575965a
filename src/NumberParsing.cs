using System.Globalization;
using JetBrains.Annotations;

namespace CA.Core
{
    /// <summary>
    /// Helpers related to parsing of numbers.
    /// </summary>
    public static class NumberParsing
    {
        /// <summary>
        /// Tries to parse the <paramref name="text"/> as an <see cref="int"/>.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// Parsed int or <see langword="null"/> if input string does not represent an integer value.
        /// </returns>
        [Pure, CanBeNull]
        public static int? TryParseInt([NotNull, LocalizationRequired(false)] string text)
        {
            // Invariant culture and NumberStyles.Integer accept optional sign and surrounding
            // whitespace only; "1,000", "1.5" and values beyond int range all yield null rather
            // than throwing.
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue))
                return null;

            return parsedValue;
        }
    }
}
