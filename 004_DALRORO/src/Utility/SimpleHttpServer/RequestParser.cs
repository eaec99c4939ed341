/*
 * Reads one GET request straight from the network stream: the request line, header lines up to the
 * first empty line, then exactly Content-Length body bytes. Reading byte by byte and never past
 * the body leaves the stream at the start of the next request on a kept-alive connection.
 * Malformed input raises RequestParserException carrying the status HttpSession sends back. A
 * connection closed in the middle of a line surfaces as IOException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Sockets;
using DALRORO.Utility.Logging;
using System.Text;
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer
{
    /// <summary>
    /// Fail by aborting the connection or sending an error response.
    /// </summary>
    class RequestParserException : Exception
    {
		/// <summary>
		/// HttpSession sends this status, with the exception message, as the error response.
		/// </summary>
		public readonly HttpStatusCode Status;

        public RequestParserException(HttpStatusCode status, string message) : base(message)
		{
			Status = status;
        }
    }


    class RequestParser
    {
        // ------------------------------------------------------------------------
        /// <summary>
        /// Note: Request parsing bypass standard stream to ensure no stream buffer problems between consequetive requests.
        /// </summary>
        public static HttpRequest Parse(NetworkStream stream)
        {
            HttpRequest request = new HttpRequest();

            ParseRequestLine(stream, request);

            string line;
            // Each header line goes straight into the request's headers. The first empty line ends
            // the block, and a closed stream throws from ReadLine instead.
            while ((line = ReadLine(stream)).Length > 0)
            {
                request.HeadersImpl.AddHttpHeaderLine(line);
            }
            
            // The body is read only after all headers, since its length comes from the
            // Content-Length header.
            ParseMessageBody(stream, request);

            return request;
        }

        // ------------------------------------------------------------------------
        private static string ReadLine(NetworkStream stream)
        {
            // LF ends a line and CR is dropped wherever it occurs. Bytes are decoded as ASCII, so
            // bytes above 127 come out as '?'. Reaching the end of the stream before LF throws,
            // even when part of a line has been collected.
            IList<byte> bytes = new List<byte>(100);

            int x;
            while (true)
            {
                x = stream.ReadByte();
                if (x == -1)
                {
                    // Stream closed...
                    throw new IOException("Connection closed");
                }
                else if (x == '\n')
                {
                    // Done reading line
                    break;
                }
                else if (x != '\r')
                {
                    // Ignore CR
                    bytes.Add(Convert.ToByte(x));
                }
            }

            // convert the bytes to a string
            byte[] bytes2 = new byte[bytes.Count];
            bytes.CopyTo(bytes2, 0);
            string line = Encoding.ASCII.GetString(bytes2, 0, bytes2.Length);
            // The stream's hash code tells apart lines from different connections in the trace.
            DefaultLogger.Instance.Trace("ReadLine {0}: '{1}'", stream.GetHashCode(), line);
            return line;
        }


        private static void ParseRequestLine(NetworkStream stream, HttpRequest req)
        {
            string line = ReadLine(stream);
            // The pattern is unanchored, so the line need only contain "GET <url> HTTP/1.1". Other
            // methods and HTTP/1.0 request lines fail and get 405.
            Regex re = new Regex(@"GET\s+(\S+)\s+HTTP/1.1");
            Match match = re.Match(line);
            if (!match.Success)
            {
                throw new RequestParserException(HttpStatusCode.MethodNotAllowed, "Unsupported method " + line);
            }

            // Example: "GET /a?x=1&y=b%20c HTTP/1.1" gives Url "/a" and Params x="1", y="b c".
            string url = match.Groups[1].Value;

            // Split parameters...
            int paramIndex = url.IndexOf('?');
            if (paramIndex < 0)
            {
                req.Url = url;
                return;
            }

            // The path before '?' is stored as received; only parameter values are unescaped
            // below.
            req.Url = url.Substring(0, paramIndex);

            string paramString = url.Substring(paramIndex + 1);
            // Empty pieces, as after a trailing '?' or '&', carry no parameter.
            foreach (string param in paramString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splits at the first '=', so "a=1=2" gives a="1=2". A piece "a" without '=' is
                // rejected with 400.
                int p = param.IndexOf('=');
                if (p < 0)
                    throw new RequestParserException(HttpStatusCode.BadRequest, "Missing value for parameter " + param);

                string pName = param.Substring(0, p);
                // Uri.UnescapeDataString decodes %XX sequences but leaves '+' as it is.
                string pValue = Uri.UnescapeDataString(param.Substring(p + 1));
                // Names compare case-sensitively, so "a" and "A" are separate parameters, while a
                // repeated exact name is rejected with 400.
                if (req.Params.ContainsKey(pName))
                    throw new RequestParserException(HttpStatusCode.BadRequest, "Duplicate parameter " + pName);

                req.Params[pName] = pValue;
            }
        }

        private static bool ParseHeader(NetworkStream stream, HttpRequest req)
        {
            string line = ReadLine(stream);
            if (line.Length == 0)
                return false; // No more headers, empty line found

            req.HeadersImpl.AddHttpHeaderLine(line);
            return true;
        }

        private static void ParseMessageBody(NetworkStream stream, HttpRequest req)
        {
            // An absent header reads as "", leaving MessageBody as the empty array.
            string lenString = req.Headers.ContentLength;
            if (lenString.Length == 0)
                return;

            try
            {
                // Non-numeric, overflowing or negative values, and a connection that ends early,
                // all end in the catch below and become 400.
                int len = Int32.Parse(lenString);
                if (len < 0)
                    throw new ArgumentOutOfRangeException("Content-Length", len, "Negative length");

                // Grow the body as data arrives instead of reserving the announced length up front
                using (MemoryStream body = new MemoryStream())
                {
                    // Reads in chunks of at most 8192 bytes, so Content-Length 20000 takes at
                    // least three reads (8192, 8192, 3616), or more if the network delivers less
                    // per read. Length 0 gives an empty buffer, skips the loop and yields an empty
                    // body.
                    byte[] buffer = new byte[Math.Min(len, 8192)];
                    int read = 0;
                    while (read < len)
                    {
                        int n = stream.Read(buffer, 0, Math.Min(buffer.Length, len - read));
                        // Read returning 0 means the peer closed before the announced length
                        // arrived.
                        if (n <= 0)
                            throw new EndOfStreamException("Connection closed after " + read + " bytes");
                        body.Write(buffer, 0, n);
                        read += n;
                    }
                    req.MessageBody = body.ToArray();
                }
            }
            catch (Exception e)
            {
                // Wrapping the I/O errors too means a truncated body gets a 400 response, rather
                // than the silent close that a plain IOException gets in SessionThreadEntry.
                throw new RequestParserException(HttpStatusCode.BadRequest, "Invalid Content-Length=" + lenString + ": " + e.Message);
            }
        }
    }
}
