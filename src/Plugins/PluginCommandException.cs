/*
 * Reports a failed plugin command with its exit code and captured standard error. It also records
 * whether the process was terminated instead of exiting by itself.
 */
using System;
using Telvonex.Core.Contracts;

namespace CA.Core.Plugins
{
	public class PluginCommandException : Exception
	{
		public PluginCommandException(int exitCode, string message, string standardError, bool terminated)
			: base(message)
		{
			ExitCode = exitCode;
			StandardError = standardError;
			Terminated = terminated;
		}

		public int ExitCode { get; }

		public string StandardError { get; }

		public bool Terminated { get; }
	}
}
