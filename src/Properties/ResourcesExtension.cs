using System.Globalization;
using System.Text.RegularExpressions;

namespace CA.Core.Properties;

/// <summary>
///     Localization extensions.
/// </summary>
public static class ResourcesExtension
{
    /// <summary>
    /// Sets the arguments to the format. This should only be done on UI strings.
    /// Replaces double back slashes with a single back slash.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The argument list.</param>
    /// <returns>A <see cref="string"/></returns>
    public static string FormatUI(this string format, params object[] args)
    {
        // Regex.Unescape turns escape sequences in resource text, such as a doubled backslash or
        // \n, into real characters before formatting. Placeholders are then filled using the
        // current culture.
        return string.Format(CultureInfo.CurrentCulture, Regex.Unescape(format), args);
    }
}
