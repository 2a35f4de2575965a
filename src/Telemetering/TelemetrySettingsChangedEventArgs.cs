/*
 * Event data carrying two flags about sharing anonymous data, set at construction and read-only
 * afterwards.
 */
using System;

namespace CA.Core.Telemetering
{
    public class TelemetrySettingsChangedEventArgs : EventArgs
    {
        public TelemetrySettingsChangedEventArgs(bool mayShareAnonymousData, bool canShareAnonymousData)
        {
            MayShareAnonymousData = mayShareAnonymousData;
            CanShareAnonymousData = canShareAnonymousData;
        }

        public bool MayShareAnonymousData { get; }
        public bool CanShareAnonymousData { get; }
    }
}
