/*
 * Pairs a counter name with its PerformanceCounterType; both are stored as given and stay settable
 * afterwards.
 */
using System.Diagnostics;

namespace CA.Core.Diagnostics;

public class CounterDescription
{
    public CounterDescription(string name, PerformanceCounterType counterType)
    {
        Name = name;
        CounterType = counterType;
    }

    public string Name { get; set; }

    public PerformanceCounterType CounterType { get; set; }
}
