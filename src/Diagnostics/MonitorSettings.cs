/*
 * Holds a fixed set of monitoring options: a delay before the first run, a repeat interval, and
 * one on/off flag per monitored resource. All properties are get-only, so values never change
 * after construction. Three constructors fill them: a parameterless one with one-minute timings,
 * one that derives most flags from a single WMI switch, and one that takes every flag explicitly.
 */
namespace CA.Core.Diagnostics
{
    using System;

    /// <summary>
    /// Defines the settings for the <see cref="SystemMonitor"/> class.
    /// </summary>
    public class MonitorSettings
    {
        /// <summary>
        /// Defaults: first run after one minute, then every minute, with WMI-based monitoring left
        /// on.
        /// </summary>
        public MonitorSettings()
            : this(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), false)
        {
        }

        /// <summary>
        /// When isWmiDisabled is true, CPU, disk, memory, network and exception monitoring turn
        /// off, while handle and thread monitoring stay on regardless.
        /// </summary>
        public MonitorSettings(TimeSpan firstRunDelay, TimeSpan periodicInterval, bool isWmiDisabled)
        {
            FirstRunDelay = firstRunDelay;
            PeriodicInterval = periodicInterval;
            IsMonitoringCpu = !isWmiDisabled;
            IsMonitoringDisks = !isWmiDisabled;
            IsMonitoringHandles = true;
            IsMonitoringMemory = !isWmiDisabled;
            IsMonitoringNetwork = !isWmiDisabled;
            IsMonitoringThreads = true;
            IsMonitoringExceptions = !isWmiDisabled;
            // GUI handles are monitored only when the process runs in an interactive user session,
            // independent of the WMI switch.
            IsMonitoringGuiHandles = Environment.UserInteractive;
        }

        /// <summary>
        /// Sets every flag directly, bypassing the WMI and interactive-session rules of the
        /// constructor above.
        /// </summary>
        public MonitorSettings(
            TimeSpan firstRunDelay,
            TimeSpan periodicInterval,
            bool isMonitoringCpu,
            bool isMonitoringDisks,
            bool isMonitoringHandles,
            bool isMonitoringMemory,
            bool isMonitoringNetwork,
            bool isMonitoringThreads,
            bool isMonitoringExceptions,
            bool isMonitoringGuiHandles)
        {
            FirstRunDelay = firstRunDelay;
            PeriodicInterval = periodicInterval;
            IsMonitoringCpu = isMonitoringCpu;
            IsMonitoringDisks = isMonitoringDisks;
            IsMonitoringHandles = isMonitoringHandles;
            IsMonitoringMemory = isMonitoringMemory;             
            IsMonitoringNetwork = isMonitoringNetwork;
            IsMonitoringThreads = isMonitoringThreads;
            IsMonitoringExceptions = isMonitoringExceptions;
            IsMonitoringGuiHandles = isMonitoringGuiHandles;
        }

        public TimeSpan FirstRunDelay { get; }

        public TimeSpan PeriodicInterval { get; }

        public bool IsMonitoringCpu { get; }

        public bool IsMonitoringDisks { get; }

        public bool IsMonitoringHandles { get; }

        public bool IsMonitoringGuiHandles { get; }

        public bool IsMonitoringMemory { get; }

        public bool IsMonitoringNetwork { get; }

        public bool IsMonitoringThreads { get; }

        public bool IsMonitoringExceptions { get; }
    }
}
