/*
 * Builds one telemetry event that describes a finished clip export. The export settings become
 * string properties. The export folder name is sent only as a hashed sensitive value. Other
 * properties are added depending on whether the file size can be read, whether the video is
 * redacted and whether audio is included. The collected properties are sent once, at the end,
 * under the Export category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telvonex.Core.Logging;
using WindowsClientApi.Streaming.MediaStreaming;

namespace CA.Core.Telemetering;

public static class ExportTelemetryHelper
{
    /// <summary>
    /// Sends telemetry event describing prerequisites and attributes for an export clip job.
    /// </summary>
    public static void SendExportClipTelemetry(string exportFolderName, string exportFileName, bool isIncidentReport, bool includeFilePlayer,
                                               bool isZipping, bool hasZipPassword, bool hasDigitalSignature, bool createPlaylist, bool hasNotes, bool hasAudio,
                                               TimeSpan duration, QualityLevel? quality, bool isVideoRedacted, int backgroundType,
                                               IEnumerable<int> boundingBoxMaskingEffects, string transcodingVideoEncodingFormat,
                                               string audioEncodingFormat, string mediaContainerFormat, Enum exportResult)
    {
        // Wrapping the folder name makes its Value the result of ComputeHash, which hashes the
        // name salted with the machine identifier instead of sending the raw name; a null name
        // gives an empty string.
        var exportFolderNameProperty = SensitiveTelemetryPropertyValue.Create(exportFolderName);

        // Booleans go through the invariant culture so they read True or False on every machine,
        // and a null quality becomes an empty string.
        var telemetryProperties = new TelemetryProperties
        {
            {TelemetryProperty.ExportSession, exportFolderNameProperty},
            {TelemetryProperty.ExportSessionIsIncidentReport, isIncidentReport.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportIncludePlayer, includeFilePlayer.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportAsZip, isZipping.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportUsesZipPassword, hasZipPassword.ToString(CultureInfo.InvariantCulture) },
            {TelemetryProperty.ExportUsesDigitalSignature, hasDigitalSignature.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportUsesAsfPlaylist, createPlaylist.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportClipDuration, duration.ToString()},
            {TelemetryProperty.ExportClipQuality, quality?.ToString() ?? ""},
            {TelemetryProperty.ExportClipHasNotes, hasNotes.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportClipHasAudio, hasAudio.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportClipIsRedacted, isVideoRedacted.ToString(CultureInfo.InvariantCulture)},
            {TelemetryProperty.ExportClipResult, exportResult.ToString()},
            { TelemetryProperty.ExportClipMediaContainerFormat, mediaContainerFormat }

        };

        if (exportFileName != null)
        {
            // Only access-denied and missing-file errors are caught. Either one logs a warning and
            // leaves out the size property. Any other exception leaves the method before the event
            // is sent.
            try
            {
                telemetryProperties.Add(TelemetryProperty.ExportClipFileSize, new FileInfo(exportFileName).Length.ToString(CultureInfo.InvariantCulture));
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Warn($"Failed to get file size for export telemetry '{exportFileName}'. {exception}");
            }
            catch (FileNotFoundException exception)
            {
                Log.Warn($"Failed to get file size for export telemetry '{exportFileName}'. {exception}");
            }
        }

        if (isVideoRedacted)
        {
            telemetryProperties.Add(TelemetryProperty.ExportClipRedactionBackground, backgroundType.ToString(CultureInfo.InvariantCulture));
            // Effect values are used directly as list indexes, so they must be non-negative. For
            // effects 0, 2, 2 the list has Max + 1 = 3 slots and the property reads [1,0,2].
            if (boundingBoxMaskingEffects.Any())
            {
                //calculate list of used masking effects (from effect in enum) and their respective usage count
                var uniqueCounts = new List<int>(new int[boundingBoxMaskingEffects.Max() + 1]);
                foreach (int effect in boundingBoxMaskingEffects)
                {
                    uniqueCounts[effect]++;
                }

                telemetryProperties.Add(TelemetryProperty.ExportClipRedactionMaskCount, $"[{string.Join(",", uniqueCounts)}]");
            }

            telemetryProperties.Add(TelemetryProperty.ExportClipTranscodingFormat, transcodingVideoEncodingFormat);
        }

        // Like the transcoding format above, the audio format is recorded only when it applies.
        if (hasAudio)
        {
            telemetryProperties.Add(TelemetryProperty.ExportClipAudioEncodingFormat, audioEncodingFormat);
        }

        // The event is sent with whatever properties were gathered, including when the file size
        // could not be read.
        Telemetry.Event(TelemetryCategory.Export, "ExportClip", telemetryProperties);
    }

}
