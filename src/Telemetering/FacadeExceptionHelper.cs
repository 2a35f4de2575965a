using System;
using System.Collections.Generic;

namespace CA.Core.Telemetering;

public static class FacadeExceptionHelper
{
    /// <summary>
    /// Creates a <see cref="IReadOnlyList{T}"/> of <see cref="Tuple{T1, T2}"/> from <see cref="Exception.GetType"/> and <see cref="Exception.Message"/> information.
    /// NOTE that inner exceptions are never sent as information, this is by design.
    /// </summary>
    /// <param name="exception"></param>
    /// <returns><see cref="IReadOnlyList{T}.Count"/> always starts as 1 where further exisiting elements are from <see cref="AggregateException"/>'s inner exceptions.</returns>
    public static IReadOnlyList<Tuple<string, string>> CreateFacadeExceptionInformation(Exception exception)
    {
        // The first entry always describes the exception passed in, so the list is never empty.
        var information = new List<Tuple<string, string>> {
            new(exception.GetType().ToString(), exception.Message) //base Exception telemetry
            //note that we never drill into the InnerException, this is by design
        };

        if (exception is AggregateException aggregateException)
        {
            // Aggregate any inner exceptions into the base exception information, this is highly useful when wanting to see what used
            // to exist as AggregatedException's inner exceptions.
            foreach (var flattenedException in aggregateException.Flatten().InnerExceptions)
            {
                information.Add(new Tuple<string, string>(flattenedException.GetType().ToString(), flattenedException.Message));
            }
        }

        return information;
    }

}
