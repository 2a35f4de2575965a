using System;
using System.Text.RegularExpressions;

namespace CA.Core.Net;

/// <summary>
/// Helpers for URI schemes and addresses; NoPort (-1) is the same value Uri uses when a URI has no
/// port.
/// </summary>
public static class UriHelper
{
    public const int NoPort = -1;
    public const int DefaultRtspPort = 554;
    public const string HttpScheme = "http";
    public const string HttpsScheme = "https";
    public const string RtspScheme = "rtsp";
    public const string O3CScheme = "o3c";

    public static readonly string[] HttpAndHttpsSchemes = { HttpScheme, HttpsScheme };

    public static bool IsUri(string address)
    {
        return Uri.TryCreate(address, UriKind.Absolute, out _);
    }

    public static bool IsWebUri(string address)
    {
        if (Uri.TryCreate(address, UriKind.Absolute, out Uri result))
        {
            // Case-sensitive comparison; this works because Uri lowercases the scheme.
            if (result.Scheme == HttpScheme || result.Scheme == HttpsScheme)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Determines whether the specified URI has any of the specified schemes.
    /// </summary>
    /// <param name="address">The URI to check by scheme.</param>
    /// <param name="schemes">The schemes to check.</param>
    /// <returns>true if the URI has any of the specified schemes; otherwise, false.</returns>
    public static bool HasScheme(string address, params string[] schemes)
    {
        // Null or empty input, or an empty scheme list, returns false instead of throwing.
        if (string.IsNullOrEmpty(address) || (schemes?.IsEmpty() ?? true))
            return false;

        if (Uri.TryCreate(address, UriKind.Absolute, out Uri result))
            return HasScheme(result, schemes);

        return false;
    }

    /// <summary>
    /// Determines whether the specified URI has any of the specified schemes.
    /// </summary>
    /// <param name="uri">The URI to check by scheme.</param>
    /// <param name="schemes">The schemes to check.</param>
    /// <returns>true if the URI matches any scheme; otherwise false.</returns>
    public static bool HasScheme(Uri uri, params string[] schemes)
    {
        if (uri == null || (schemes?.IsEmpty() ?? true))
            return false;

        // The comparison ignores case, so "HTTP" matches "http".
        return schemes.Contains(x => x.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase));
    }

    public static string RemoveProtocol(string address)
    {
        var regex = new Regex(@"^[0-9a-zA-Z]+:\/\/");
        Match match = regex.Match(address);
        return !match.Success ? address : address.Substring(match.Length);
    }

    public static string CleanUpAddress(string address)
    {
        // Removes only one trailing slash, so "a//" becomes "a/".
        if (address.EndsWith("/", StringComparison.OrdinalIgnoreCase))
        {
            address = address.Substring(0, address.Length - 1);
        }
        return address;
    }

    public static string GetDnsSafeHost(string address)
    {
        // Input that is not an absolute URI is returned unchanged, so a bare hostname passes
        // through.
        if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
            return address;

        return uri.DnsSafeHost;
    }
}
