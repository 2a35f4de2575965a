namespace CA.Core.Acap
{
    /// <summary>
    /// The type of ACAP application.
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// The VMD 4 application
        /// </summary>
        VideoMotionDetection4,
        /// <summary>
        /// The VMD 2 application
        /// </summary>
        VideoMotionDetection2,
        /// <summary>
        /// The metadata application
        /// </summary>
        Metadata,
        /// <summary>
        /// The local eap file
        /// </summary>
        LocalFile
    }
}
