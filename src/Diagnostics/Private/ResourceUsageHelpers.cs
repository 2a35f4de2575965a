using System.Diagnostics;
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.Text;

namespace CA.Core.Diagnostics.Private;

internal static class ResourceUsageHelpers
{
    /// <summary>
    /// Returns the performance counter instance name for the process id, or null if no instance
    /// matches. Several processes can share the same executable name, so the names are not unique
    /// and each one must be checked by its "ID Process" value.
    /// </summary>
    public static string? GetInstanceName(int processId, PerformanceCounterCategory category)
    {
        foreach (var instanceName in category.GetInstanceNames())
        {
            // The "_Global_" aggregate has no single process id, so it is skipped.
            if (instanceName != "_Global_")
            {
                // The counter is always read from the "Process" category, whatever category is
                // passed in. Only that category's instance names are enumerated.
                using var performanceCounter = new PerformanceCounter("Process", "ID Process", instanceName, true);
                // The raw value is truncated to int, which is the width of a Windows process id.
                var idProcess = (int)performanceCounter.RawValue;
                if (idProcess == processId)
                {
                    return instanceName;
                }
            }
        }

        return null;
    }

    public static string GetMemorySizeString(long value)
    {
        // The long overload keeps the sign, for example -1024 gives "-1 KB".
        return string.Format(CultureInfo.InvariantCulture, "{0,7}", DataSizeToString.GetByteSizeText(value));
    }

    public static string GetMemorySizeString(ulong value)
    {
        // The text is right-aligned in seven characters so that columns line up across log lines.
        return string.Format(CultureInfo.InvariantCulture, "{0,7}", DataSizeToString.GetByteSizeText(value));
    }

    public static PerformanceCounter? TryCreatePerformanceCounter(string categoryName, string counterName)
    {
        return TryCreatePerformanceCounter(categoryName, counterName, string.Empty);
    }

    /// <summary>
    /// This method is used to be able to recover from errors when creating the needed PerformanceCounters.
    /// It will dramatically reduce the number of exceptions thrown if an error should occur while creating
    /// the counters. Also if the registry values are corrupted or gone, the creation of the counters won't throw.
    /// </summary>
    /// <param name="categoryName">Name of the performance counter category</param>
    /// <param name="counterName">Name of the performance counter</param>
    /// <param name="instanceName">Name of the performance counter category instance, or an empty string (""), if the category contains a single instance.</param>
    public static PerformanceCounter? TryCreatePerformanceCounter(string categoryName, string counterName, string instanceName)
    {
        PerformanceCounter? counter = null;
        try
        {
            counter = new PerformanceCounter(categoryName, counterName, instanceName, true);
            // The first NextValue primes the counter and returns 0, so later reads give a real
            // rate. It also brings out a missing category or counter here, not on the first log.
            counter.NextValue();
        }
        catch (InvalidOperationException e)
        {
            // If the constructor succeeded but the first read failed, the counter is still
            // returned non-null.
            Log.Error("Problems creating registry values. categoryName='{0}', counterName='{1}'. Exception={2}.",
                categoryName, counterName, e);
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            Log.Error("Unable to create PerformanceCounter. categoryName='{0}', counterName='{1}', instanceName='{2}'. Exception={3}.",
                    categoryName, counterName, instanceName, e);
        }

        // Null means creation failed, and callers treat null as meaning the counter is
        // unavailable.
        return counter;
    }

    /// <summary>
    /// This method is used to be able to recover from errors when creating the needed PerformanceCounters.
    /// It will dramatically reduce the number of exceptions thrown if an error should occur while creating
    /// the counters. Also if the registry values are corrupted or gone, the creation of the counters won't throw.
    /// </summary>
    /// <param name="categoryName">Name of the performance counter category</param>
    /// <param name="counters">List of counter names.</param>
    /// <param name="keyName">The name of the key whose value defines the instance to use.</param>
    /// <param name="isKeyVolatile">True if the keyName property points to a property on an internal instance instead of the instance level.</param>
    /// <param name="instanceName">The name of the instance to count.</param>
    /// <param name="instanceValue">The instance to count.</param>
    public static WmiPerformanceCounter? TryCreateWmiPerformanceCounter(string categoryName, IList<CounterDescription> counters, string keyName, bool isKeyVolatile, string instanceName, string instanceValue)
    {
        WmiPerformanceCounter? counter = null;
        try
        {
            counter = new WmiPerformanceCounter(categoryName, counters, keyName, isKeyVolatile, instanceName, instanceValue);
            // The first Next takes a baseline sample, so the values read later are deltas.
            counter.Next();
        }
        catch (UnauthorizedAccessException e)
        {
            // Only access errors are caught here. Any other exception from WMI propagates to the
            // caller.
            Log.Error(() =>
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Unable to create WmiPerformanceCounter. categoryName='{0}', counters='{1}', keyName='{2}', isKeyVolatile='{3}', instanceName='{4}', instanceValue='{5}'. Exception={6}.",
                    categoryName, string.Join("; ", counters.Select(counter => counter.Name).ToArray()), keyName, isKeyVolatile, instanceName, instanceValue, e));
        }

        return counter;
    }
}
