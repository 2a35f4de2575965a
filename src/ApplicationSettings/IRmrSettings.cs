namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Defines well-known RMR settings
    /// </summary>
    public interface IRmrSettings
    {
        /// <summary>
        /// Returns the RMR root path
        /// </summary>
        /// <returns></returns>
        string GetRmrRoot();

        /// <summary>
        /// Returns true if SRA is enabled locally
        /// </summary>
        bool GetIsSraEnableLocal();
    }
}
