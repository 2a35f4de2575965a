using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.Text;
using CA.Core.Components.Metadata.Model;

namespace CA.Core.Components
{
    /// <summary>
    /// Represents a command that performs some action on the component (i.e. install).
    /// </summary>
    public class ComponentCommand
    {
        /// <summary>
        /// <para><see cref="ComponentCommand"/> constructor</para>
        /// </summary>
        public ComponentCommand(CommandType commandType, string executable, string workingDirectory, string arguments)
        {
            // Executable and working directory must be non-null; arguments may be null.
            Asserter.Requires(executable != null);
            Asserter.Requires(workingDirectory != null);

            this.CommandType = commandType;
            this.Executable = executable;
            this.WorkingDirectory = workingDirectory;
            this.Arguments = arguments;
        }

        /// <summary>
        /// The path to the executable
        /// </summary>
        public string Executable { get; }

        /// <summary>
        /// The working directory
        /// </summary>
        public string WorkingDirectory { get; }

        /// <summary>
        /// Additional arguments
        /// </summary>
        public string Arguments { get; }

        /// <summary>
        /// The type of the command
        /// </summary>
        public CommandType CommandType { get; }

        /// <summary>
        /// Converts the component command to a string.
        /// </summary>
        public override string ToString()
        {
            // Used for logging, so it lists type, executable, arguments and working directory on
            // one line.
            return Txt.I($"'{this.CommandType}' command. {nameof(Executable)}: {Executable},",
                         $" {nameof(Arguments)}: {Arguments},",
                         $" {nameof(WorkingDirectory)}: {WorkingDirectory}");
        }
    }
}
