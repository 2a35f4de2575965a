/*
 * Exception that carries the Path of a file that could not be written. Path defaults to empty and
 * can be changed.
 */
namespace CA.Core.Certificates;

using System;

public class FileWritingException : Exception
{
	public string Path { get; set; } = string.Empty;

	public FileWritingException(string path)
	{
		Path = path;
	}

	public FileWritingException(string message, string path)
		: base(message)
	{
		Path = path;
	}

	public FileWritingException(string message, string path, Exception inner)
		: base(message, inner)
	{
		Path = path;
	}
}
