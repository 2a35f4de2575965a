/*
 * Exception subclass that only forwards the caller's message to Exception.
 */
using System;

namespace CA.Core.Net;

public class NoMatchingNetworkInterfacesException : Exception
{
    public NoMatchingNetworkInterfacesException(string message) : 
        base(message)
    { }
}
