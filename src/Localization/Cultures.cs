using System.Globalization;

namespace CA.Core.Localization
{
    /// <summary>
    /// Central storage for culture settings.
    /// </summary>
    public static class Cultures
    {
        /// <summary>
        /// Gets the culture used for the user interface.
        /// </summary>
        /// <value>
        /// The culture used to for the user interface.
        /// </value>
        public static CultureInfo UICulture { get; internal set; }
    }
}
