/*
 * Reads raw performance-counter properties from one WMI object and turns two consecutive readings
 * into calculated values through CounterSample.Calculate. The constructor builds a WQL query for
 * the chosen counters plus three timing properties. For a stable key it resolves the management
 * object once; for a volatile key, Next re-queries the object on every call. Each successful Next
 * shifts the current samples to previous and stores fresh raw samples, so GetValue compares
 * against an empty sample until Next has succeeded twice. Repeated WMI failures are logged up to a
 * cap whose count is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;

using Telvonex.Core.Logging;

using CA.Core.OS;

namespace CA.Core.Diagnostics
{
    public class WmiPerformanceCounter : IDisposable
    {
        /// <summary>
        /// With a limit of 2, the first two failures log the plain warning and the third logs the
        /// final warning. Later failures are silent until a success resets the count.
        /// </summary>
        private static readonly int MaxNumberOfLogWarnings = 2;
        private bool isDisposed;

        private ManagementObjectSearcher searcher;
        private ManagementObject performanceObject;
        private IList<CounterDescription> counters;

        /// <summary>
        /// Static, so every instance shares one failure count, and a success in any instance resets
        /// it for all of them.
        /// </summary>
        private static int logWarningCounter;

        /// <summary>
        /// When true, the object is fetched again from the searcher on every Next instead of once
        /// in the constructor.
        /// </summary>
        private bool isKeyVolatile;

        private Dictionary<string, CounterSample> previousSamples;
        private Dictionary<string, CounterSample> currentSamples;

        public WmiPerformanceCounter(
            string categoryName,
            IList<CounterDescription> counters,
            string keyName,
            bool isKeyVolatile,
            string instanceName,
            string instanceValue)
        {
            this.counters = counters;
            this.isKeyVolatile = isKeyVolatile;

            string query = GetQuery(
                categoryName,
                counters,
                keyName,
                instanceName,
                instanceValue);

            this.searcher = new ManagementObjectSearcher(query);

            // If this first lookup fails or matches nothing, performanceObject stays null and is
            // never reassigned for a non-volatile key. Every later Next then does nothing.
            if (!isKeyVolatile)
            {
                this.performanceObject = GetManagementObject();
                this.searcher.Dispose();
            }

            // Both dictionaries receive an entry for each counter name before the first Next. A
            // duplicate counter name makes Add throw ArgumentException here.
            InitializeSamples();
        }

        /// <summary>
        /// Uses no key property, a non-volatile lookup and no instance filter, so the first object
        /// the category query returns is used.
        /// </summary>
        public WmiPerformanceCounter(string categoryName, IList<CounterDescription> counters)
            : this(
                categoryName,
                counters,
                null,
                false,
                null,
                null)
        {
        }

        ~WmiPerformanceCounter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Next()
        {
            // The previous object is disposed before the re-query. A null result from a failed
            // lookup skips the update for this call.
            if (this.isKeyVolatile)
            {
                if (this.performanceObject != null)
                {
                    this.performanceObject.Dispose();
                }

                this.performanceObject = GetManagementObject();
            }

            if (this.performanceObject != null)
            {
                try
                {
                    // Get refreshes the object's properties from WMI. The frequency and two
                    // timestamps read next are stored in each sample so Calculate can derive rates
                    // between two readings.
                    this.performanceObject.Get();

                    long frequency = GetValue(this.performanceObject, "Frequency_PerfTime");
                    long timestamp = GetValue(this.performanceObject, "Timestamp_PerfTime");
                    long timestampSys100NS = GetValue(this.performanceObject, "Timestamp_Sys100NS");

                    foreach (CounterDescription counter in this.counters)
                    {
                        long rawValue = GetValue(this.performanceObject, counter.Name);

                        // Shifting before storing keeps exactly two readings per counter, e.g. raw
                        // values 10 then 25 yield previous 10 and current 25 after the second
                        // call.
                        this.previousSamples[counter.Name] = this.currentSamples[counter.Name];
                        this.currentSamples[counter.Name] = new CounterSample(rawValue, 0, 0, frequency, timestamp, timestampSys100NS, counter.CounterType);
                    }

                    // Any success clears the shared failure count, which re-enables warnings after
                    // the cap was reached.
                    logWarningCounter = 0;
                }
                catch (ManagementException managementException)
                {
                    // On failure the samples keep their last values, and the searcher is rebuilt
                    // from the same query text. Only a ManagementException is handled here;
                    // InvalidCastException from GetValue propagates to the caller.
                    string queryString = this.searcher.Query.QueryString;

                    if (logWarningCounter < MaxNumberOfLogWarnings)
                    {
                        Log.Warn("Unable to update values on performance object. This is the " + (logWarningCounter + 1).ToString(CultureInfo.InvariantCulture) + "th time this fails since last success. Try recreate searcher with query: " + queryString + " {0}", managementException);
                        logWarningCounter++;
                    }
                    else if (logWarningCounter == MaxNumberOfLogWarnings)
                    {
                        Log.Warn("Unable to update values on performance object. This is the " + (logWarningCounter + 1).ToString(CultureInfo.InvariantCulture) + "th time this fails since last success. This problem will not be logged any more. Try recreate searcher with query: " + queryString + " {0}", managementException);
                        logWarningCounter++;
                    }

                    this.searcher.Dispose();
                    this.searcher = new ManagementObjectSearcher(queryString);
                }
            }
        }

        public float GetValue(string counterName)
        {
            // Throws KeyNotFoundException for a name that was not among the counters given to the
            // constructor.
            return CounterSample.Calculate(this.previousSamples[counterName], this.currentSamples[counterName]);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (this.searcher != null)
                    {
                        this.searcher.Dispose();
                    }

                    if (this.performanceObject != null)
                    {
                        this.performanceObject.Dispose();
                    }
                }

                this.isDisposed = true;
            }
        }       

        /// <summary>
        /// Accepts only the unsigned integer types ushort, uint and ulong, widened to long. A
        /// missing (null) property reads as 0, and any other type throws InvalidCastException.
        /// </summary>
        private static long GetValue(ManagementObject performanceObject, string propertyName)
        {
            object value = performanceObject.GetPropertyValue(propertyName);

            if (value != null)
            {
                Type type = value.GetType();

                if (type == typeof(ushort))
                {
                    return Convert.ToInt64((ushort)value);
                }

                if (type == typeof(uint))
                {
                    return Convert.ToInt64((uint)value);
                }

                if (type == typeof(ulong))
                {
                    return (long)(ulong)value;
                }

                throw new InvalidCastException("Counter data type not supported");
            }

            return 0;
        }

        private ManagementObject GetManagementObject()
        {
            IList<ManagementObject> managementObjects = null;

            try
            {
                // Only the first result is returned, and the caller takes ownership of it. The
                // finally block disposes every other result, starting at index 1. Any exception is
                // logged and yields null.
                using (ManagementObjectCollection results = this.searcher.Get())
                {
                    managementObjects = results.Cast<ManagementObject>().ToList();
                    return managementObjects.FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                Log.Error("GetManagementObject - Error when getting management object. {0}", exception);
            }
            finally
            {
                if (managementObjects != null)
                {
                    for (int index = 1; index < managementObjects.Count; index++)
                    {
                        managementObjects[index].Dispose();
                    }
                }
            }

            return null;
        }

        private void InitializeSamples()
        {
            this.previousSamples = new Dictionary<string, CounterSample>();
            this.currentSamples = new Dictionary<string, CounterSample>();

            foreach (CounterDescription counter in counters)
            {
                this.previousSamples.Add(counter.Name, new CounterSample());
                this.currentSamples.Add(counter.Name, new CounterSample());
            }
        }

        private static string GetQuery(
            string categoryName,
            IList<CounterDescription> counters,
            string keyName,
            string instanceName,
            string instanceValue)
        {
            string internalInstanceFilter = null;

            // A filter is added only when both the instance property name and its value are given;
            // otherwise the query is unfiltered.
            if (instanceName != null && instanceValue != null)
            {
                // GetSearchString backslash-escapes single quotes in the value, so the value stays
                // inside the quoted WQL string.
                internalInstanceFilter = string.Format(CultureInfo.InvariantCulture, "{0} = '{1}'", instanceName, instanceValue);
            }

            return SystemInformation.GetSearchString(categoryName, GetPropertiesText(counters, keyName), internalInstanceFilter);
        }

        /// <summary>
        /// For counters "A" and "B" with key "Name", the result is "A, B, Name, Frequency_PerfTime,
        /// Timestamp_PerfTime, Timestamp_Sys100NS".
        /// </summary>
        private static string GetPropertiesText(IList<CounterDescription> counters, string keyName)
        {
            StringBuilder result = new StringBuilder();

            foreach (CounterDescription counter in counters)
            {
                result.Append(counter.Name + ", ");
            }

            if (keyName != null)
            {
                result.Append(keyName + ", ");
            }

            // The timing properties always come last with no trailing separator, which is why each
            // earlier item is followed by ", ".
            result.Append("Frequency_PerfTime, Timestamp_PerfTime, Timestamp_Sys100NS");

            return result.ToString();
        }
    }
}
