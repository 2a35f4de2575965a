/*
 * Base for counter monitors bound to one instance name. Subclasses implement Initialize, create
 * their counters through CreatePerformanceCounter and set IsInitialized; their readers call
 * VerifyInitialized first. CreatePerformanceCounter records each counter so that Dispose can
 * release it. Failures while creating a counter surface as DiagnosticsException.
 */
namespace CA.Core.Diagnostics;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Telvonex.Core.Logging;

public abstract class PerformanceMonitor : IDisposable
{
    private readonly List<PerformanceCounter> performanceCounters;
    private readonly string instanceName;
    private bool isDisposed;

    protected PerformanceMonitor(string instanceName)
    {
        this.instanceName = instanceName;
        performanceCounters = new List<PerformanceCounter>();
    }

    public string InstanceName
    {
        get
        {
            return instanceName;
        }
    }

    /// <summary>
    /// The base class never sets this; each subclass sets it at the end of Initialize. A throw
    /// partway through therefore leaves it false, and a retry passes VerifyNotInitialized.
    /// </summary>
    protected bool IsInitialized
    {
        get;
        set;
    }

    public abstract void Initialize();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected void VerifyNotInitialized()
    {
        if (IsInitialized)
        {
            throw new InvalidOperationException("The monitor has already been initialized.");
        }
    }

    protected void VerifyInitialized()
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("The monitor has not been initialized.");
        }
    }

    /// <summary>
    /// Counters are disposed only on the disposing path; isDisposed is set either way, so a second
    /// call does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            if (disposing)
            {
                Log.Debug("Disposing {0}", instanceName);
                foreach (PerformanceCounter counter in performanceCounters)
                {
                    counter.Dispose();
                }
            }
        }

        isDisposed = true;
    }

    protected PerformanceCounter CreatePerformanceCounter(string categoryName, string counterName)
    {
        const string message = "Unable to create PerformanceCouter. categoryName='{0}', counterName='{1}', instanceName='{2}'.";

        PerformanceCounter counter;
        try
        {
            // The last argument opens the counter read-only, for sampling.
            counter = new PerformanceCounter(categoryName, counterName, instanceName, true);
        }
        catch (UnauthorizedAccessException e)
        {
            throw new DiagnosticsException(string.Format(CultureInfo.InvariantCulture, message, categoryName, counterName, instanceName), e);
        }
        catch (FormatException e)
        {
            throw new DiagnosticsException(string.Format(CultureInfo.InvariantCulture, message, categoryName, counterName, instanceName), e);
        }
        catch (InvalidOperationException e)
        {
            // Unlike the other two cases, this message includes the inner exception's text and
            // leaves out the instance name.
            throw new DiagnosticsException(string.Format(CultureInfo.InvariantCulture, "Problems creating registry values, categoryName='{0}', counterName='{1}'. e={2}.", categoryName, counterName, e), e);
        }

        performanceCounters.Add(counter);
        return counter;
    }
}
