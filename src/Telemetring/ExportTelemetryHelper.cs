/*
 * Builds one ExportClip telemetry event that describes a finished clip export and passes it to
 * Telemetry.Event. The export settings become strings keyed by TelemetryProperty. The export
 * folder name is hashed with the machine-bound Telemetry.ComputeHash, so clips from one folder can
 * be grouped without sending the name. The file size is added only when the file can be read.
 * Redaction details are added only for redacted video.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telvonex.Core.Logging;
using WindowsClientApi.Common.LongRunning;
using WindowsClientApi.Streaming.MediaStreaming;

namespace CA.Core.Telemetring
{
    public static class ExportTelemetryHelper
    {
        public static void SendExportClipTelemetry(string exportFolderName, string exportFileName,
            bool isIncidentReport, bool includeFilePlayer, bool isZipping, bool hasZipPassword,
            bool hasDigitalSignature, bool createPlaylist, bool hasNotes, bool hasAudio, TimeSpan duration,
            QualityLevel? quality, bool isVideoRedacted, int backgroundType, IEnumerable<int> maskTypes,
            DetailedChildJobResult exportResult)
        {
            // Every clip exported into the same folder on this machine gets the same session
            // value.
            string exportSession = Telemetry.ComputeHash(exportFolderName);
            // Values are formatted with the invariant culture so the text does not depend on the
            // locale. A null quality is sent as an empty string.
            var properties = new Dictionary<TelemetryProperty, string>
            {
                {TelemetryProperty.ExportSession, exportSession},
                {
                    TelemetryProperty.ExportSessionIsIncidentReport,
                    isIncidentReport.ToString(CultureInfo.InvariantCulture)
                },
                {TelemetryProperty.ExportIncludePlayer, includeFilePlayer.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportAsZip, isZipping.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportUsesZipPassword, hasZipPassword.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportUsesDigitalSignature, hasDigitalSignature.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportUsesAsfPlaylist, createPlaylist.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportClipDuration, duration.ToString()},
                {TelemetryProperty.ExportMzStreamingQuality, quality?.ToString() ?? ""},
                {TelemetryProperty.ExportClipHasNotes, hasNotes.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportClipHasAudio, hasAudio.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportClipIsRedacted, isVideoRedacted.ToString(CultureInfo.InvariantCulture)},
                {TelemetryProperty.ExportClipResult, exportResult.ToString()}
            };

            // The file size is best effort. A missing or inaccessible file only logs a warning,
            // and the event is still sent without the size.
            try
            {
                properties.Add(TelemetryProperty.ExportClipFileSize,
                    new FileInfo(exportFileName).Length.ToString(CultureInfo.InvariantCulture));
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn($"Failed to get file size for export telemetry '{exportFileName}'. {ex}");
            }
            catch (FileNotFoundException ex)
            {
                Log.Warn($"Failed to get file size for export telemetry '{exportFileName}'. {ex}");
            }

            if (isVideoRedacted)
            {
                properties.Add(TelemetryProperty.ExportClipRedactionBackground,
                    backgroundType.ToString(CultureInfo.InvariantCulture));

                if (maskTypes.Any())
                {
                    // Builds a histogram indexed by mask type, sized to the largest type plus one.
                    // Example: types {2, 0, 2} give three zero slots, which are counted up to 1,
                    // 0, 2.
                    List<int> maskTypesCount = new List<int>(new int[maskTypes.Max() + 1]);
                    foreach (int maskType in maskTypes)
                    {
                        maskTypesCount[maskType]++;
                    }

                    // Sent as a bracketed comma list, for the example above "[1,0,2]".
                    properties.Add(TelemetryProperty.ExportClipRedactionMaskCount, "[" + string.Join(",", maskTypesCount) + "]");
                }
            }

            Telemetry.Event(TelemetryCategory.Export,
                TelemetryEvent.ExportClip,
                properties);
        }
    }
}
