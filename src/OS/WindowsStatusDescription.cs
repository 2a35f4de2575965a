using System;

namespace CA.Core.OS
{
	/// <summary>
	/// Extension clas for <see cref="WindowsStatus"/> enum.
	/// </summary>	
	public static class WindowsStatusDescription
	{
		/// <summary>
		/// Gets textual description of current <see cref="WindowsStatus"/> value.
		/// </summary>
		public static string GetDescription(this WindowsStatus status)
		{
			switch (status) 
			{
				case WindowsStatus.Unknown:
					return "Unknown";
				case WindowsStatus.Ok:
					return "Ok";
				case WindowsStatus.Error:
					return "Error";
				case WindowsStatus.Degraded:
					return "Degraded";
				case WindowsStatus.PredictsFailure:
					return "Predicts Failure";
				case WindowsStatus.Starting:
					return "Starting";
				case WindowsStatus.Stopping:
					return "Stopping";
				case WindowsStatus.Service:
					return "Service";
				default:
					// Any value outside the eight listed members, such as an integer cast to
					// WindowsStatus, throws here. A new enum member needs its own case.
					throw new ArgumentException("Unknown Windows status: " + status, "status");
			}
		}
	}
}
