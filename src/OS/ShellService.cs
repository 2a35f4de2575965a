/*
 * Exposes Shell's static output capture through the IShellService interface, delegating unchanged.
 */
namespace CA.Core.OS
{
    public class ShellService : IShellService
    {
        public string GetExecutableOutput(string fileName, string arguments)
        {
            return Shell.GetExecutableOutput(fileName, arguments);
        }
    }
}
