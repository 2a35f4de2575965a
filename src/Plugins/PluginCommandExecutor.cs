/*
 * Runs a plugin command through cmd /C as a hidden child process, applies the configured
 * environment variables, and collects standard error line by line in the background. It checks for
 * exit at a fixed interval. When cancellation is requested or the execution timeout passes, it
 * kills the whole process tree, finding children by parent process ID. After exit it waits a
 * bounded time for standard error to close. It then returns when the exit code is zero and nothing
 * was killed, and otherwise throws a PluginCommandException carrying the exit code, the standard
 * error text and the terminated flag.
 */
namespace CA.Core.Plugins
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.ComponentModel;
	using System.Management;
	using Telvonex.Core.DependencyInjection;
	using Telvonex.Core.Logging;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Text;

	/// <summary>
	/// Executes plugin commands.
	/// </summary>
	[SingleInstance]
	public class PluginCommandExecutor : IPluginCommandExecutor
	{
		private readonly IPluginCommandExecutorSettings defaultSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="PluginCommandExecutor"/> class.
		/// </summary>
		public PluginCommandExecutor(IPluginCommandExecutorSettings defaultSettings)
		{
			this.defaultSettings = defaultSettings;
		}

		/// <inheritdoc/>
		public Task ExecuteCommandAsync(
			PluginCommand command,
			CancellationToken ct) => this.ExecuteCommandAsync(command, ct, this.defaultSettings);

		/// <inheritdoc />
		public async Task ExecuteCommandAsync(
			PluginCommand command,
			CancellationToken ct,
			IPluginCommandExecutorSettings settings)
		{
			var startInfo = CreateProcessStartInfo(command);
			// Settings entries overwrite any inherited variable with the same name.
			foreach (var environmentVariable in settings.EnvironmentVariables)
			{
				startInfo.Environment[environmentVariable.Key] = environmentVariable.Value;
			}
			var standardErrorBuilder = new StringBuilder();
			// Set when the process is killed, so a killed process counts as a failure even if it
			// reports exit code zero.
			var terminated = false;

			using (var standardErrorWaitHandle = new AutoResetEvent(false))
			{
				using (var process = new Process())
				{
					process.StartInfo = startInfo;
					process.ErrorDataReceived += ErrorDataReceivedEventHandler(standardErrorWaitHandle, standardErrorBuilder);

					StartProcess(command, process);

					// Reading can only begin after Start; each line then arrives through the
					// handler on another thread.
					process.BeginErrorReadLine();

					var timer = Stopwatch.StartNew();
					// Each pass waits up to CancellationCheckInterval, so cancellation and timeout
					// are noticed at most one interval late. For example, a 1 s interval with a 10
					// s timeout gives about ten checks before the kill.
					while (!process.HasExited)
					{
						if (ct.IsCancellationRequested || timer.Elapsed > settings.ExecutionTimeout)
						{
							Log.Info($"Terminating plugin command execution for {command.Executable}. Cancellation requested: {ct.IsCancellationRequested}. Elapsed time: {timer.Elapsed}");
							KillProcessTree(process.Id);
							await WaitForExitAsync(process, settings.ExecutionTerminationTimeout);
							terminated = true;
							break;
						}

						await WaitForExitAsync(process, settings.CancellationCheckInterval);
					}

					// The null line that signals the end of standard error can arrive after
					// HasExited turns true; waiting here lets the buffer fill. It goes on
					// regardless once StandardErrorWaitTimeout elapses.
					standardErrorWaitHandle.WaitOne(settings.StandardErrorWaitTimeout);

					// Success needs both a zero exit code and no termination.
					if (process.ExitCode == 0 && !terminated)
					{
						return;
					}

					var standardError = standardErrorBuilder.ToString().Trim();

					var exceptionMessage = CreateExceptionMessage(command, process, terminated, standardError);
					throw new PluginCommandException(process.ExitCode, exceptionMessage, standardError, terminated);
				}
			}
		}

		private static ProcessStartInfo CreateProcessStartInfo(PluginCommand command)
		{
			var executable = command.Executable;
			var workingDirectory = command.WorkingDirectory;
			var arguments = command.Arguments;

			Log.Info(string.Join(Environment.NewLine,
				"Executing plugin command",
				$"Executable: {executable}",
				$"Working Directory: {workingDirectory}",
				$"Arguments: {arguments}"));

			// The executable is quoted only when it contains a space, so a path such as C:\Program
			// Files\tool.exe stays one token. Arguments are appended to cmd exactly as given.
			return new ProcessStartInfo
			{
				FileName = "cmd",
				WorkingDirectory = workingDirectory,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				ErrorDialog = false,
				UseShellExecute = false,
				RedirectStandardError = true,
				Arguments = executable.Contains(" ")
					? $"/C \"{executable}\" {arguments}"
					: $"/C {executable} {arguments}"
			};
		}

		private static DataReceivedEventHandler ErrorDataReceivedEventHandler(AutoResetEvent standardErrorWaitHandle, StringBuilder standardErrorBuilder)
		{
			return new DataReceivedEventHandler((sender, e) =>
			{
				// A null Data value marks the end of the stream, which releases the wait in
				// ExecuteCommandAsync.
				if (e.Data == null)
				{
					standardErrorWaitHandle.Set();
				}
				else
				{
					standardErrorBuilder.AppendLine(e.Data);
				}
			});
		}

		private static void StartProcess(PluginCommand command, Process process)
		{
			try
			{
				process.Start();
			}
			catch (Win32Exception winEx)
			{
				Log.Warn($"Command {command.Executable} could not be executed. There was an error in opening the associated file.{winEx}");
				throw new FaultedPluginInstallationException($"Failed to execute command {command}.", winEx);
			}
			catch (InvalidOperationException invEx)
			{
				Log.Warn($"Command {command.Executable} could not be executed. {invEx}");
				throw new FaultedPluginInstallationException($"Failed to execute command {command}.", invEx);
			}
		}

		private static Task WaitForExitAsync(Process process, TimeSpan waitDuration)
		{
			// The blocking WaitForExit runs on the thread pool so the caller can await it; the
			// cast drops fractional milliseconds.
			return Task.Run(() => process.WaitForExit((int)waitDuration.TotalMilliseconds));
		}

		private static void KillProcessTree(int pid)
		{
			// Children are found by parent ID and killed depth first, before the given process, so
			// descendants started through the cmd wrapper are not left running.
			using (var searcher = new ManagementObjectSearcher(
				$"Select * From Win32_Process Where ParentProcessID={pid}"))
			{
				foreach (var mo in searcher.Get())
				{
					KillProcessTree(Convert.ToInt32(mo["ProcessID"], CultureInfo.InvariantCulture));
				}
			}

			// Failures are only logged, so a process that has already exited does not stop the
			// rest of the tree from being killed.
			try
			{
				Process.GetProcessById(pid).Kill();
			}
			catch (ArgumentException argEx)
			{
				Log.Warn($"Killing the process with id {pid} failed. The process is not running.{argEx}");
			}
			catch (Win32Exception winEx)
			{
				Log.Warn($"Killing the process with id {pid} failed. The process could not be terminated.{winEx}");
			}
			catch (InvalidOperationException invEx)
			{
				Log.Warn($"Killing the process with id {pid} failed. The process has exited.{invEx}");
			}
		}

		private static string CreateExceptionMessage(PluginCommand command, Process process, bool terminated, string standardError)
		{
			return string.Join(
				Environment.NewLine,
				$"Command execution failed with exit code: {process.ExitCode}",
				$"Working Directory: {command.WorkingDirectory}",
				$"Executable: {command.Executable}",
				$"Arguments: {command.Arguments}",
				$"Terminated: {terminated}",
				$"Standard Error: {standardError}");
		}
	}
}
