/*
 * Holds the command-line option and optional parsed value for the main HTTP port.
 */
namespace CA.Core.ApplicationSettings;

public interface ICommandLinePortSettings
{
    string MainHttpPortParameterOption { get; }
    int? MainHttpPortParameterArgument { get; set; }
}
