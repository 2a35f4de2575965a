/*
 * Exception subclass that only forwards a message to its base.
 */
namespace CA.Core;

public class CommandLineOptionException : Exception
{
    public CommandLineOptionException(string message) : base(message)
    {
    }
}
