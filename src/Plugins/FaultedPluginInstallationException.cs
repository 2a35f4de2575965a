/*
 * Defines the exception raised when a plugin installation fails; it carries a message and,
 * optionally, the underlying cause.
 */
using System;

namespace CA.Core.Plugins
{
	public class FaultedPluginInstallationException : Exception
	{
		public FaultedPluginInstallationException(string message) : base(message, null)
		{
		}

		public FaultedPluginInstallationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
