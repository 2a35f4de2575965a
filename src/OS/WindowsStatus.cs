namespace CA.Core.OS
{
	/// <summary>
	/// Status of the operating system, as WMI's Win32_OperatingSystem.Status gives it.
	/// </summary>
	public enum WindowsStatus
	{
		Unknown,
		Ok,
		Error,
		Degraded,
		PredictsFailure,
		Starting,
		Stopping,
		Service,
	}
}
