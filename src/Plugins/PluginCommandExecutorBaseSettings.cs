/*
 * Supplies default limits for running plugin commands, which subclasses can override one by one.
 * The defaults are five minutes per command, a cancellation check every 15 seconds, 30 seconds to
 * terminate and 15 seconds to wait for standard error.
 */
using System;
using System.Collections.Generic;

namespace CA.Core.Plugins
{
	public abstract class PluginCommandExecutorBaseSettings : IPluginCommandExecutorSettings
	{
		public virtual TimeSpan ExecutionTimeout { get; } = TimeSpan.FromMinutes(5);

		public virtual TimeSpan CancellationCheckInterval { get; } = TimeSpan.FromSeconds(15);

		public virtual bool ShouldTerminateWhenAcsTerminates => false;

		public virtual TimeSpan ExecutionTerminationTimeout { get; } = TimeSpan.FromSeconds(30);

		public virtual TimeSpan StandardErrorWaitTimeout { get; } = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Each settings instance gets its own empty dictionary, so adding variables to one
		/// instance does not affect another.
		/// </summary>
		public virtual IDictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();
	}
}
