/*
 * Contract that gives the current time as a Timestamp, a UTC DateTime or a local DateTime.
 */
using System;
namespace CA.Core.Time{
    public interface IClock
    {
        Timestamp GetCurrentTime();
        DateTime GetCurrentUtcTime();
        DateTime GetCurrentLocalTime();
    }
}
