using System;
using System.IO;
using System.Text;

namespace CA.Core.IO
{
  /// <summary>
  /// Wrapper around an Stream that will always attempt to fill its buffer.
  /// </summary>
  public class StubbornStreamReader
  {
    private readonly Stream stream;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="stream">Wrapped stream.</param>
    public StubbornStreamReader(Stream stream)
    {
      this.stream = stream;
    }

    /// <summary>
    /// Fills the given buffer.
    /// </summary>
    /// <param name="buffer">The buffer to fill.</param>
    /// <param name="offset">Where in the buffer to start writing.</param>
    /// <param name="length">How many bytes to read.</param>
    /// <returns>The total number of bytes read.  Less than the number requested if the stream is out of bytes.</returns>
    public int ReadExactly(byte[] buffer, int offset, int length)
    {
      // Stream.Read may return fewer bytes than asked; looping until 0 is what makes the read
      // exact.
      int readCount = 0;
      int bytesRead = 0;
      while (readCount < length)
      {
        bytesRead = stream.Read(buffer, offset + readCount, length - readCount);
        readCount += bytesRead;
        if (bytesRead == 0)
          break;
      }

      return readCount;
    }

    /// <summary>
    /// In the case of escape sequences, we may encounter multibyte sequences embedded within
    /// a single line.  So, we need a means to read a known number of bytes given the RTF header
    /// information. However, the problem with bulk reads is that our StreamReader seems to lose track of
    /// byte position once it hits a unicode byte sequence (i.e. \'27).  This method circumvents StreamReader
    /// by first reading a known number of bytes
    /// directly from the binary stream before adding them to the StringBuilder.
    /// </summary>
    /// <param name="paragraph">Text of the document to which to add the characters read.</param>
    /// <param name="length">Length of the value in the src_bytecount header field of the rtfrtf item which matches what we are about to parse.</param>
    /// <returns>Number of characters appended to the paragraph</returns>
    public int ReadExactly(StringBuilder paragraph, int length)
    {
      if (paragraph == null)
        throw new ArgumentNullException("paragraph");

      int readCount = 0;
      int bytesRead = 0;
      var bytes = new byte[length];
      while (readCount < length)
      {
        bytesRead = stream.Read(bytes, readCount, length - readCount);
        readCount += bytesRead;
        if (bytesRead == 0)
          break;
      }

      // convert bytes to characters
      var chars = new char[readCount];
      // Each byte maps straight to the char of the same code (0-255), with no text decoding.
      for (int i = 0; i < readCount; i++)
        chars[i] = Convert.ToChar(bytes[i]);

      // append converted StringBuilder and return character count
      paragraph.Append(chars);
      return readCount;
    }

    /// <summary>
    /// Simple method to read a known number of bytes from the stream and return them as a string.
    /// </summary>
    /// <param name="length">The length of the bytes to read</param>
    /// <returns>
    /// A string containing the data read from the stream.  May be shorter than length if the stream ends prematurely.
    /// </returns>
    public string ReadExactlyAsString(int length)
    {
      // Reads one byte at a time so no bytes past the requested count are consumed from the
      // stream.
      var b = new byte[1];
      var builder = new StringBuilder(length);
      for (int i = 0; i < length; ++i)
      {
        var numRead = stream.Read(b, 0, 1);
        if (numRead == 0)
          break;
        builder.Append(Convert.ToChar(b[0]));
      }

      return builder.ToString();
    }

    /// <summary>
    /// Reads RTF data byte by byte until it hits a line terminator consisting of CR LF.
    /// The line is then appended to the passed StringBuilder and returned.  The method is
    /// useful for reading the beginning of a document to identify it.  Don't use it for general
    /// RTF parsing because of the byte-by-byte read, which is a bit slow for external streams.
    /// </summary>
    /// <param name="paragraph">The StringBuilder to which the read text is appended.</param>
    /// <returns>The line that was read from the stream.</returns>
    public string ReadLineAsString(StringBuilder paragraph)
    {
      if (paragraph == null)
        throw new ArgumentNullException("paragraph");

      var b = new byte[1];
      var builder = new StringBuilder();
      bool newLineIndicator = false;
      for (; ; )
      {
        // exit conditions
        var numRead = stream.Read(b, 0, 1);
        if (numRead == 0)
          break;

        builder.Append(Convert.ToChar(b[0]));
        // Stops only on the CR LF pair; a bare LF does not end the line, and the terminator is
        // kept in the result.
        if (newLineIndicator && b[0] == 10)
          break;

        if (b[0] == 13)
          newLineIndicator = true;
        else
          newLineIndicator = false;
      }

      paragraph.Append(builder.ToString());
      return builder.ToString();
    }
  }
}
