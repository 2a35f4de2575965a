namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Defines well-known WCF settings
    /// </summary>
    public interface IWcfSettings
    {
        /// <summary>
        /// Returns configured product suffix.
        /// </summary>
        string ProductSuffix { get; }
    }
}
