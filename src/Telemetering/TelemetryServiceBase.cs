using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Extensions;
using Telvonex.Core.Logging;

namespace CA.Core.Telemetering
{
	/// <summary>
	/// Provides base telemetry service logic.
	/// </summary>
	public abstract class TelemetryServiceBase : ITelemetryService
	{
		#region Fields

		/// <summary>
		/// Created on each Start and cleared by Stop; the loop it belongs to disposes it once it is
		/// cancelled.
		/// </summary>
		private CancellationTokenSource cts;
		private readonly TimeSpan beforeStartInterval = TimeSpan.FromMinutes(5);
		private readonly TimeSpan inbetweenInterval = TimeSpan.FromMinutes(2);
		private readonly TimeSpan longInterval = TimeSpan.FromHours(24);
		private bool isStarted;

		#endregion Fields

		#region Main functions

		public abstract Task CallTelemetryMethodsAsync(CancellationToken ct);

		#endregion Main functions

		#region Service lifetime

		public void Start()
		{
			if (this.isStarted)
			{
				Log.Error("Service already started.");
				throw new InvalidOperationException("Service already started.");
			}

			cts = new CancellationTokenSource();
			// Runs without being awaited, so Start returns at once; Stop, or the loop when a send
			// fails, resets isStarted.
			this.SendTelemetrySystemSetupPeriodicallyAsync(cts).FailOnFaulted();

			this.isStarted = true;
		}

		public void Stop()
		{
			cts?.Cancel();
			// The cancelled loop ends later, so a Start right after this one begins a new loop.
			cts = null;
			this.isStarted = false;
		}

		#endregion Service lifetime

		#region Private methods

		protected async Task ShortDelayAsync(CancellationToken ct)
		{
			await Task.Delay(inbetweenInterval, ct);
		}

		/// <summary>
		/// Sends the telemetry system setup periodically.
		/// </summary>
		private async Task SendTelemetrySystemSetupPeriodicallyAsync(CancellationTokenSource source)
		{
			var ct = source.Token;
			try
			{
				await Task.Delay(beforeStartInterval, ct);

				// One round a day: send, then wait 24 hours; the first round comes five minutes
				// after Start.
				while (true)
				{
					try
					{
						await CallTelemetryMethodsAsync(ct);
						await Task.Delay(longInterval, ct);
					}
					catch (OperationCanceledException) when (ct.IsCancellationRequested)
					{
						// Cancellation in either the send or the day-long wait ends the loop
						// quietly.
						break;
					}
				}

				source.Dispose();
			}
			catch (OperationCanceledException) when (ct.IsCancellationRequested)
			{
				// Stop during the first five-minute wait is a normal end, not a failure.
				source.Dispose();
			}
			catch (Exception ex)
			{
				// Reached when a send throws, so the loop stops after any failure.
				Log.Warn($"Anonymous system setup failed: {ex}");
				Telemetry.Exception(TelemetryCategory.Telemetry, ex);
			}
			finally
			{
				// After a Stop the flag may already belong to the next Start.
				if (cts == source)
				{
					this.isStarted = false;
				}
			}
		}

		#endregion Private methods
	}
}
