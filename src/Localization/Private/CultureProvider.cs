using System.Globalization;

namespace CA.Core.Localization.Private
{
    /// <summary>
    /// The central culture provider based on the application language setting instead of overriding the current culture from windows.
    /// </summary>
    internal class CultureProvider : ICultureProvider
    {
        /// <summary>
        /// Gets the culture used for the user interface.
        /// </summary>
        /// <value>
        /// The culture used to for the user interface.
        /// </value>
        public CultureInfo UICulture => Cultures.UICulture;
    }
}
