/*
 * Holds one runnable plugin command: its kind, the program to run, the folder to run it in, and
 * its arguments. The object cannot be changed after it is built.
 */
using Telvonex.Core.Contracts;
using CA.Core.Text;

namespace CA.Core.Plugins
{
	public class PluginCommand
	{
		public PluginCommand(CommandType commandType, string executable, string workingDirectory, string arguments)
		{
			// Executable and working directory are checked for null, but arguments may be null
			// when a command takes none.
			Asserter.Requires(executable != null);
			Asserter.Requires(workingDirectory != null);

			this.CommandType = commandType;
			Executable = executable;
			WorkingDirectory = workingDirectory;
			Arguments = arguments;
		}

		public string Executable { get; }

		public string WorkingDirectory { get; }

		public string Arguments { get; }

		public CommandType CommandType { get; }

		public override string ToString()
		{
			// Builds a one-line description from three pieces, naming the command type followed by
			// executable, arguments and working directory.
			return Txt.I($"'{CommandType}' command. {nameof(Executable)}: {Executable},",
						 $" {nameof(Arguments)}: {Arguments},",
						 $" {nameof(WorkingDirectory)}: {WorkingDirectory}");
		}
	}
}
