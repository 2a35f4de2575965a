/*
 * Exception that ProcessService.StartProcess throws when a started process cannot be added to the
 * job object.
 */
namespace CA.Core.Processes;

using System;

[Serializable]
internal class ProcessChildTrackerException : Exception
{
    public ProcessChildTrackerException()
    {
    }

    public ProcessChildTrackerException(string message)
        : base(message)
    {
    }
}
