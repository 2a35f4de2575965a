/*
 * Works out the current user's default web browser on Windows by reading the HTTP URL association
 * from the registry and mapping it to one of the browser name constants. GetSystemDefaultBrowser
 * first matches the ProgId text. If that fails, it falls back to the open command registered for
 * that ProgId. When nothing matches, it returns the Edge constant.
 */
using Microsoft.Win32;

namespace CA.Core.Web;

public static class WebBrowserHelper
{
    public static readonly string? MsEdge = "msedge";
    public static readonly string? Chrome = "chrome";
    public static readonly string? Firefox = "firefox";
    public static readonly string? Safari = "safari";
    public static readonly string? Opera = "opera";

    public static string GetSystemDefaultBrowser()
    {
        using var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
        var progId = registryKey?.GetValue("ProgId")?.ToString();

        // A missing key or a blank ProgId yields the Edge constant rather than null.
        if (string.IsNullOrWhiteSpace(progId))
        {
            return MsEdge;
        }

        var browserValue = GetBrowserFromText(progId);

        if (browserValue != null)
        {
            return browserValue;
        }

        // Reached only when the ProgId names none of the browsers. The default value of its open
        // command goes through the same substring tests.
        using var shellKey = Registry.ClassesRoot.OpenSubKey($@"{progId}\shell\open\command");
        var browserPathText = shellKey?.GetValue(null)?.ToString();


        return !string.IsNullOrWhiteSpace(browserPathText) ? GetBrowserFromText(browserPathText) ?? MsEdge : MsEdge;
    }

    private static string? GetBrowserFromText(string value)
    {
        // Matching is case-insensitive and the first hit wins. The plain "edge" test comes last
        // and maps to the Edge constant.
        if (value.Contains(Chrome, StringComparison.OrdinalIgnoreCase))
        {
            return Chrome;
        }

        if (value.Contains(Firefox, StringComparison.OrdinalIgnoreCase))
        {
            return Firefox;
        }

        if (value.Contains(Safari, StringComparison.OrdinalIgnoreCase))
        {
            return Safari;
        }

        if (value.Contains(Opera, StringComparison.OrdinalIgnoreCase))
        {
            return Opera;
        }

        if (value.Contains("edge", StringComparison.OrdinalIgnoreCase))
        {
            return MsEdge;
        }

        return null;
    }
}
