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
		/// Created on each Start and disposed and cleared by the loop once it is cancelled.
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
			// Runs without being awaited, so Start returns at once; the loop resets isStarted when
			// it ends.
			this.SendTelemetrySystemSetupPeriodicallyAsync(cts.Token).FailOnFaulted();

			this.isStarted = true;
		}

		public void Stop()
		{
			cts?.Cancel();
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
		private async Task SendTelemetrySystemSetupPeriodicallyAsync(CancellationToken ct)
		{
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

				cts.Dispose();
				cts = null;
			}
			catch (OperationCanceledException) when (ct.IsCancellationRequested)
			{
				// Stop during the first five-minute wait is a normal end, not a failure.
				cts.Dispose();
				cts = null;
			}
			catch (Exception ex)
			{
				// Reached when a send throws, so the loop stops after any failure.
				Log.Warn($"Anonymous system setup failed: {ex}");
				Telemetry.Exception(TelemetryCategory.Telemetry, ex);
			}
			finally
			{
				this.isStarted = false;
			}
		}

		#endregion Private methods
	}
}
