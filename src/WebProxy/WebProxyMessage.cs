/*
 * Parses a raw HTTP or RTSP message into a first row, an ordered header list and a body as soon as
 * it is constructed, and can serialise it again after its headers have been edited. Parsing
 * decodes the bytes as ASCII, splits the header block from the body at the first blank line and
 * reads each header as a name and a value. Only a parse that finishes without error sets parseOk;
 * until then GetByteArray returns the original bytes, so messages it cannot read pass through
 * unchanged. Header lookups match names case-insensitively and convert values with the
 * TypeDescriptor converter of the requested type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Telvonex.Core.Logging;

namespace CA.Core.WebProxy
{
    public class WebProxyMessage : IWebProxyMessage
    {
        private readonly byte[] rawMessage;
        /// <summary>
        /// Kept as arrays because they feed the string.Split overload that takes string separators.
        /// </summary>
        private readonly string[] lineBreak = ["\r\n"];
        private readonly string[] doubleLineBreak = ["\r\n\r\n"];
        /// <summary>
        /// A list rather than a dictionary, so that header order and repeated header names survive
        /// a rebuild.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private string firstRow;
        /// <summary>
        /// Stays false unless ParseMessage reaches its end. Header edits then have no effect on the
        /// bytes GetByteArray returns.
        /// </summary>
        private bool parseOk = false;

        public WebProxyMessage(byte[] rawMessage, bool isRequest)
        {
            this.rawMessage = rawMessage;
            this.IsRequest = isRequest;

            ParseMessage(rawMessage);
        }

        public bool IsRequest { get; }
        public WebProxyMessageProtocol Protocol { get; private set; }
        public string Method { get; private set; }
        public string RelativePath { get; private set; }
        public string ResponseStatus { get; private set; }
        public byte[] Body { get; private set; }

        /// <summary>
        /// Returns the first header with the given name and a non-empty value, converted to T. For
        /// example, T=int with "Content-Length: 42" gives 42. On a missing header or a failed
        /// conversion it returns false and leaves headerValue at default.
        /// </summary>
        public bool TryGetHeaderValue<T>(string name, out T? headerValue)
        {
            headerValue = default(T);

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            var value = this.headers.FirstOrDefault(kvp => kvp.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(kvp.Value)).Value;

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                headerValue = (T)converter.ConvertFromString(value);
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to get values for header ({name}): {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts every matching header in order. It returns an empty list for an empty name or
        /// no matches, and null as soon as any value fails to convert, so partial results are never
        /// returned.
        /// </summary>
        public IReadOnlyList<T?> TryGetHeaderValues<T>(string name)
        {
            var headerValues = new List<T?>();
            
            if (string.IsNullOrEmpty(name))
            {
                return headerValues;
            }

            var values = this.headers.Where(kvp => kvp.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(kvp.Value));
            
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                foreach (var value in values)
                {
                    headerValues.Add((T)converter.ConvertFromString(value.Value));
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to get values for header ({name}): {e}");
                return null;
            }

            return headerValues;
        }

        /// <summary>
        /// Appends at the end. Without overwrite, a header with the same name is kept as a
        /// duplicate; with overwrite, every case-insensitive match is removed first.
        /// </summary>
        public void AddHeader(string name, string value, bool overwrite = false)
        {
            if (overwrite)
            {
                RemoveHeader(name);
            }

            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void RemoveHeader(string name)
        {
            headers.RemoveAll(kvp => string.Equals(kvp.Key, name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Rebuilds first row, headers and a blank line with CRLF endings, then appends the body
        /// unchanged.
        /// </summary>
        public byte[] GetByteArray()
        {
            if (!parseOk)
            {
                return rawMessage;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(firstRow).Append(lineBreak[0]);
            foreach (var header in headers)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", header.Key, header.Value)).Append(lineBreak[0]);
            }
            sb.Append(lineBreak[0]);

            // ASCII encoding replaces any non-ASCII character in headers with '?'.
            var headerBytes = Encoding.ASCII.GetBytes(sb.ToString());

            if (Body == null || Body.Length == 0)
            {
                return headerBytes;
            }

            return headerBytes.Concat(Body).ToArray();
        }

        private void ParseMessage(byte[] rawBytes)
        {
            if (rawBytes == null)
            {
                return;
            }

            try
            {
                // With RemoveEmptyEntries, "GET / HTTP/1.1\r\nHost: a\r\n\r\n" yields a single
                // entry, so Body stays null when nothing follows the blank line.
                var rows = Encoding.ASCII.GetString(rawBytes).Split(doubleLineBreak, StringSplitOptions.RemoveEmptyEntries).ToList();
                var headerRows = rows.FirstOrDefault();

                if (rows.Count > 1)
                {
                    var headerRowsWithDoubleLineBreak = headerRows + doubleLineBreak[0];
                    // ASCII maps one character to one byte, so this length is exactly the byte
                    // offset where the body begins. The body keeps any later blank lines
                    // untouched.
                    var headerRowsLength = Encoding.ASCII.GetBytes(headerRowsWithDoubleLineBreak).Length;
                    Body = rawBytes.Skip(headerRowsLength).ToArray();
                }

                if (string.IsNullOrEmpty(headerRows))
                {
                    return;
                }

                var splittedHeaders = headerRows.Split(lineBreak, StringSplitOptions.RemoveEmptyEntries).ToList();
                
                firstRow = splittedHeaders.FirstOrDefault();
                
                // A first row without a recognised protocol stops parsing here, leaving parseOk
                // false.
                if (string.IsNullOrEmpty(firstRow) || !HasSupportedProtocol(firstRow))
                {
                    return;
                }

                if (this.IsRequest)
                {
                    // Takes the first two space-separated tokens, so "GET /index.html HTTP/1.1"
                    // gives Method "GET" and RelativePath "/index.html".
                    this.Method = firstRow.Split(' ').FirstOrDefault();
                    this.RelativePath = firstRow.Split(' ').Skip(1).FirstOrDefault();
                    this.ResponseStatus = null;
                }
                else
                {
                    this.Method = null;
                    this.RelativePath = null;
                    // For a response row the reason phrase is taken, so "RTSP/1.0 200 OK" yields "OK"
                    // and "HTTP/1.1 404 Not Found" yields "Not Found".
                    this.ResponseStatus = string.Join(" ", firstRow.Split(' ').Skip(2));
                }
                // Removes the first matching entry, which is the first row itself, so only header
                // lines are left.
                splittedHeaders.Remove(firstRow);

                foreach (var header in splittedHeaders)
                {
                    if (header.Contains(": ", StringComparison.InvariantCulture))
                    {
                        // Splits at the first colon, so "Host: cam:8080" gives name "Host" and
                        // value "cam:8080" after the leading spaces are trimmed.
                        var idxToSplit = header.IndexOf(':', StringComparison.InvariantCulture);

                        if (idxToSplit > 0)
                        {
                            var headerName = header.Substring(0, idxToSplit);
                            var headerValue = header.Substring(idxToSplit + 1).TrimStart(' ');

                            if (string.IsNullOrEmpty(headerName) || string.IsNullOrEmpty(headerValue))
                            {
                                // Any malformed header line stops parsing with parseOk still
                                // false. Headers already added stay in the list.
                                return;
                            }

                            this.AddHeader(headerName, headerValue);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch(Exception ex) when(ex.IsNotFatal())
            {
                return;
            }
            
            parseOk = true;
        }

        /// <summary>
        /// Needs at least three space-separated tokens and sets Protocol as a side effect. The
        /// protocol token is the third one in requests and the first in responses, and it matches
        /// "http" before "rtsp" case-insensitively; for example, "RTSP/1.0 200 OK" gives Rtsp.
        /// </summary>
        private bool HasSupportedProtocol(string row)
        {
            if (string.IsNullOrEmpty(row))
            {
                return false;
            }

            var rowParams = row.Split(' ');
            if (rowParams.Length < 3)
            {
                return false;
            }

            var protocol = IsRequest ? rowParams[2] : rowParams[0];
            if (protocol.Contains("http", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Protocol = WebProxyMessageProtocol.Http;
                return true;
            }

            if (protocol.Contains("rtsp", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Protocol = WebProxyMessageProtocol.Rtsp;
                return true;
            }

            return false;
        }
    }
}
