using System.Globalization;

namespace CA.Core.Localization
{
    public interface ICultureProvider
    {
        /// <summary>
        /// Gets the culture used for the user interface.
        /// </summary>
        CultureInfo UICulture { get; }
    }
}
