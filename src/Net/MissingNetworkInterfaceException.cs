/*
 * Exception subclass whose only constructor passes a message to Exception.
 */
using System;

namespace CA.Core.Net;

public class MissingNetworkInterfaceException : Exception
{
    public MissingNetworkInterfaceException(string message) : 
        base(message)
    { }
}
