/*
 * Watches the CLR count of exceptions thrown by the monitored process through a performance
 * counter and logs it on each sample. Initialize finds the counter instance for the given process
 * id; if that fails the counter stays null and LogResourceValues does nothing. Once the total
 * passes two billion, a first-chance exception handler is attached a single time and logs a small
 * random sample of later exceptions at debug level.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Telvonex.Core.Logging;
using CA.Core.Telemetering;

namespace CA.Core.Diagnostics.Private.ResourceUsages
{
    internal class ExceptionUsage : IResourceUsage
    {
        private const string ExceptionsCategoryName = ".NET CLR Exceptions";
        private const int TotalNumberExceptionsLoggingLimit = 2000000000;

        private PerformanceCounter thrownExceptionsCounter;

        /// <summary>
        /// Set when the limit is first crossed, so the handler is subscribed only once per
        /// instance.
        /// </summary>
        private bool hasExceededExceptionLimit;

        public void Initialize(int processId, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled)
            {
                Log.Info("Exception monitoring is disabled.");
                return;
            }

            var counterNames = new[] { "# of Exceps Thrown" };

            var category = new PerformanceCounterCategory(ExceptionsCategoryName);

            string instanceName;
            try
            {
                instanceName = ResourceUsageHelpers.GetInstanceName(processId, category);
            }
            catch (InvalidOperationException e)
            {
                Log.Info("Could not get instances for category {0}: {1}", ExceptionsCategoryName, e);
                // A failed instance lookup leaves monitoring off instead of failing Initialize.
                instanceName = null;
            }

            if (instanceName != null)
            {
                this.thrownExceptionsCounter = ResourceUsageHelpers.TryCreatePerformanceCounter(ExceptionsCategoryName, counterNames[0], instanceName);
            }

            if (this.thrownExceptionsCounter == null)
            {
                Log.Info("Exception monitoring is disabled.");
            }
            else
            {
                Log.Info("Exception monitoring is enabled.");
            }
        }

        public TelemetryProperties GetTelemetryProperties(Process process, bool isWmiMonitoringDisabled)
        {
            // Exception counts go only to the log, never into telemetry.
            return null;
        }

        public void LogResourceValues(Process process, bool isWmiMonitoringDisabled)
        {
            if (isWmiMonitoringDisabled || this.thrownExceptionsCounter == null)
            {
                return;
            }

            // The counter is a running total rather than a rate, so the value keeps growing over
            // the process's life.
            float numberExceptions = this.thrownExceptionsCounter.NextValue();
            Log.Info("Total number thrown exceptions: {0}", numberExceptions);
            if (!this.hasExceededExceptionLimit && numberExceptions > TotalNumberExceptionsLoggingLimit)
            { 
                this.hasExceededExceptionLimit = true;
                //this could be a compromised machine or an easy to trigger bug
                var rand = new Random();
                AppDomain.CurrentDomain.FirstChanceException += (sender, eventArgs) =>
                {
                    // Next(1, 10000000) returns 1 through 9999999, so each first-chance exception
                    // has about a one in ten million chance of being logged.
                    if (rand.Next(1, 10000000).Equals(42))
                        Log.Debug("FCE: {0}", eventArgs.Exception);
                };
            }
        }
    }
}
