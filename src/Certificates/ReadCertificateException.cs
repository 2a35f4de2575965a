/*
 * Exception that always carries a message and an inner exception.
 */
namespace CA.Core.Certificates;

using System;

public class ReadCertificateException : Exception
{
	public ReadCertificateException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
