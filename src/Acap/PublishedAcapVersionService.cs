/*
 * Looks up the newest published version of a VMD2 or VMD4 package by fetching a small version text
 * file over HTTP and parsing it. Every failure path ends in version 0.0 instead of an exception,
 * whether the cause is an unsupported type, a timeout, another non-fatal error or unparseable
 * text. So 0.0 means that no published version could be determined.
 */
using Telvonex.Core.Logging;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Acap.Private;

namespace CA.Core.Acap;

/// <summary>
/// The published acap version service implementation.
/// </summary>
public static class PublishedAcapVersionService
{
    private static readonly Version VersionZero = new Version(0, 0);

    /// <summary>
    /// Gets the latest published ACAP version asynchronous
    /// </summary>
    /// <param name="acapAcapTyp">The acap application type for which to return the version</param>
    /// <param name="requestTimeOutInSeconds">The http client timeout in seconds</param>
    /// <param name="ct">The CancellationToken</param>
    /// <returns>The latest published ACAP version</returns>
    public static async Task<Version> GetLatestPublishedAcapVersionAsync(AcapType acapAcapTyp, int requestTimeOutInSeconds, CancellationToken ct)
    {
        var ftpUrl = string.Empty;
        try
        {
            ct.ThrowIfCancellationRequested();
            switch (acapAcapTyp)
            {
                case AcapType.VideoMotionDetection4:
                    // The type's folder name is inserted after the shared base, giving the base
                    // followed by VMD4, then latest, then ver.txt.
                    ftpUrl = string.Format(
                        CultureInfo.InvariantCulture, Private.AcapConstants.FtpAcapBaseUrl + "{0}/latest/ver.txt", "VMD4");
                    break;
                case AcapType.VideoMotionDetection2:
                    ftpUrl = string.Format(
                        CultureInfo.InvariantCulture, Private.AcapConstants.FtpAcapBaseUrl + "{0}/latest/ver.txt", "VMD2");
                    break;
                case AcapType.Metadata:
                default:
                    // Metadata and any other type get 0.0 without a request being made.
                    return VersionZero;
            }

            using (var client = new HttpClient())
            {
                // The timeout covers the whole request; when it expires, the call throws
                // TaskCanceledException, which is caught below.
                client.Timeout = TimeSpan.FromSeconds(requestTimeOutInSeconds);
                
                var response = await client.GetAsync(ftpUrl, ct);
                var versionText = await response.Content.ReadAsStringAsync();
                Log.Debug("Latest published {0} ACAP Version is {1}", acapAcapTyp, versionText);
                // A text such as 4.2 parses to that version; any text that does not parse yields
                // 0.0.
                return Version.TryParse(versionText, out var parsedVersion) ? parsedVersion : VersionZero;
            }
        }
        catch (TaskCanceledException tce)
        {
            Log.Warn("Timeout ({0} s) occurred while checking Acap version at {1}. Exception: {2}", requestTimeOutInSeconds, ftpUrl, tce);
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            Log.Warn("Unable to check Acap version at {0}. Exception: {1}", ftpUrl, e);
        }

        return VersionZero;
    }
}
