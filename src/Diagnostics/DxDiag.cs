/*
 * Produces a DirectX diagnostic text report by running dxdiag.exe with its output sent to a fresh
 * temporary file, waiting up to five minutes, then returning the file's contents. Null is returned
 * when the process cannot be started or does not finish in time. The temporary file is deleted on
 * every path once it has been created.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Telvonex.Core.Logging;

namespace CA.Core.Diagnostics
{
    public static class DxDiag
    {
        private static readonly TimeSpan WaitForProcessTime = TimeSpan.FromMinutes(5);
        
        public static string CreateDxDiagReport()
        {
            string tempFilename = null;

            try
            {
                tempFilename = Path.GetTempFileName();

                Log.Info("Creating DxDiag report");

                var dxDiagArguments = GetArgumentsForDxDiag(tempFilename);

                var dxDiagProcess = Process.Start("dxdiag.exe", dxDiagArguments);
                
                if (dxDiagProcess == null)
                {
                    Log.Error("Problems creating DxDiag report. Could not start DxDiag process.");
                    return null;
                }

                // On timeout the process is not killed; null is returned and the finally block
                // still deletes the file.
                if (dxDiagProcess.WaitForExit((int)WaitForProcessTime.TotalMilliseconds))
                {
                    Log.Info("Creating DxDiag report completed");

                    using (var fs = new FileStream(tempFilename, FileMode.Open))
                    {
                        using (var reader = new StreamReader(fs))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }

                Log.Error("Problems creating DxDiag report. Gave up after {0}.", WaitForProcessTime);
                return null;
            }
            finally
            {
                // tempFilename stays null if GetTempFileName throws, and File.Exists returns false
                // for null, so the delete is skipped.
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }
        }

        private static string GetArgumentsForDxDiag(string tempFilename)
        {
            var argumentsBuilder = new StringBuilder();

            argumentsBuilder.Append($"/whql:off ");

            // IntPtr is 8 bytes only in a 64-bit process, so only then is /64bit added; a 32-bit
            // process gets just /whql:off and /t with the path.
            if (Is64BitProcess())
            {
                argumentsBuilder.Append("/64bit ");
            }

            // The path is quoted so that a temp path containing spaces reaches dxdiag as one
            // argument.
            argumentsBuilder.AppendFormat(CultureInfo.InvariantCulture, "/t \"{0}\"", tempFilename);

            return argumentsBuilder.ToString();
        }

        private static bool Is64BitProcess()
        {
            return IntPtr.Size == 8;
        }
    }
}
