using System;

namespace CA.Core.Wcf
{
    /// <summary>
    /// Defines the default values.
    /// </summary>
    public static class WcfDefaultValues
    {
        /// <summary>
        /// Gets the default inactivity timeout.
        /// </summary>
        public static readonly TimeSpan InactivityTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Gets the interval for keep alive alert.
        /// </summary>
        public static readonly TimeSpan EventKeepAliveTime = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Gets the time a session stays in log after the debug/profiler client loses connection.
        /// </summary>
        public static readonly TimeSpan DebugSessionTimeout = TimeSpan.FromSeconds(2 * 60);

        /// <summary>
        /// Gets the max timeout for receiving data on a child session (created by an existing session).
        /// Indefinite life is not supported. A number of 23 days is defined as max.
        /// </summary>
        public static readonly TimeSpan SessionReceiveTimeout = TimeSpan.FromDays(23);

        /// <summary>
        /// Gets the timeout for closing a client or callback.
        /// </summary>
        public static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Gets the max skew allowed between client and server.
        /// </summary>
        public static readonly TimeSpan MaxClockSkew = TimeSpan.FromHours(3);
    }
}
