namespace CA.Core.ApplicationSettings
{
	/// <summary>
	/// Upgrade status configuration.
	/// </summary>
	public interface IUpgradeStatusConfig
	{
		/// <summary>
		/// Port used for communication
		/// </summary>
		int UdpPort { get; }
	}
}
