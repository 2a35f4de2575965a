/*
 * Starts an executable hidden, captures its standard output, and returns it after the process
 * exits.
 */
namespace CA.Core.OS
{
    using System.Diagnostics;

    public static class Shell
    {
        public static string GetExecutableOutput(string fileName, string arguments)
        {
            var process = new Process { StartInfo = { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true, FileName = fileName, Arguments = arguments } };
            process.Start();

            // Reading before waiting keeps a full output pipe from blocking the child forever.
            string result = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            return result;
        }
    }
}
