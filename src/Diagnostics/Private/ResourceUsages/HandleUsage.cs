/*
 * Reports the process handle count and, in interactive sessions, its GDI and USER object counts,
 * both to telemetry and to the log. Counts come from Process.HandleCount and from the Win32
 * GetGuiResources call with the two flag values below. Neither reporting method checks the WMI
 * flag and Initialize only logs, so handle monitoring is always on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.Diagnostics.Private;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private.ResourceUsages
{
    internal class HandleUsage : IResourceUsage
    {
        /// <summary>
        /// Values passed to GetGuiResources to select GDI objects (0) or USER objects (1).
        /// </summary>
        private const int GdiObjectsFlag = 0;
        private const int UserObjectsFlag = 1;

        public void Initialize(int processId, bool isWmiMonitoringDisabled)
        {
            Log.Info("Handles monitoring is enabled.");
        }

        public TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
        {
            // The kernel handle count is included whatever the session type.
            var telemetryProperties = new TelemetryProperties
                                          {
                                              { TelemetryProperty.HandleCount, process.HandleCount.ToString(CultureInfo.InvariantCulture) }
                                          };

            // In non-interactive sessions, e.g. Session 0, calling GetGuiResources will provoke a crash. 
            // Therefore, we skip calling GetGuiResources and do not add GDI and USER handle counts to the telemetry properties.
            if (Environment.UserInteractive)
            {
                var gdiHandleCount = NativeMethods.GetGuiResources(process.Handle, GdiObjectsFlag);
                var userHandleCount = NativeMethods.GetGuiResources(process.Handle, UserObjectsFlag);

                telemetryProperties.Add(TelemetryProperty.GdiHandleCount, gdiHandleCount.ToString(CultureInfo.InvariantCulture));
                telemetryProperties.Add(TelemetryProperty.UserHandleCount, userHandleCount.ToString(CultureInfo.InvariantCulture));
            }

            return telemetryProperties;
        }

        public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
        {
            var handleCount = process.HandleCount;

            // Below 10,000 handles logs as info; 10,000 or more as a warning.
            if (handleCount < 10000)
            {
                Log.Info("Handle count: {0}", handleCount);
            }
            else
            {
                Log.Warn("Handle count: {0}", handleCount);
            }

            // Non-interactive sessions get only the kernel handle count logged, for the same
            // reason given in GetTelemetryProperties.
            if (!Environment.UserInteractive)
            {
                return;
            }

            // Both counts below warn from 9,500 up, 500 under the per-session limit noted in the
            // comments; for example 9,499 logs as info and 9,500 as a warning.
            var gdiHandleCount = NativeMethods.GetGuiResources(process.Handle, GdiObjectsFlag);
            var userHandleCount = NativeMethods.GetGuiResources(process.Handle, UserObjectsFlag);

            // GDI Limit is 10 000 per session, so ping when getting too close
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724291%28v=vs.85%29.asx
            if (gdiHandleCount < 9500)
            {
                Log.Info("GDI Handle count: {0}", gdiHandleCount);
            }
            else
            {
                Log.Warn("GDI Handle count: {0}", gdiHandleCount);
            }

            // User Limit is 10 000 per session
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724291%28v=vs.85%29.asx
            if (userHandleCount < 9500)
            {
                Log.Info("User Handle count: {0}", userHandleCount);
            }
            else
            {
                Log.Warn("User Handle count: {0}", userHandleCount);
            }
        }
    }
}
