namespace CA.Core.Telemetering
{
    /// <summary>
    /// Identity values attached to telemetry records.
    /// </summary>
    public interface ITelemetryIdentityProvider
    {
        /// <summary>
        /// CA framework should generate a unique session id for each session (i.e. it should restart the number during
        /// framework restarts).
        /// </summary>
        /// <returns>Session Id</returns>
        string GetSessionId();

        /// <summary>
        /// CA framework should provide a user ID for the telemetry data. The user ID should be unique for each user and
        /// should generally survive framework restarts.
        /// </summary>
        /// <returns>User Id</returns>
        string GetUserId();
    }
}
