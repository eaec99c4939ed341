/*
 * Reads one HTTP/1.1 request from a stream in three steps: the request line with its path and
 * query parameters, then header lines up to an empty line, then a body whose size comes from
 * Content-Length. Malformed input raises RequestParserException, which carries the status code to
 * answer with. A connection that closes while a line is being read raises IOException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
    internal class RequestParserException : Exception
    {
        /// <summary>
        /// The status to send back, such as BadRequest or MethodNotAllowed.
        /// </summary>
        public readonly HttpStatusCode Status;
        public RequestParserException(HttpStatusCode status, string message)
            : base(message)
        {
            Status = status;
        }
    }

    internal class RequestParser
    {
        public static HttpRequest Parse(Stream stream)
        {
            HttpRequest req = new HttpRequest();

            ParseRequestLine(stream, req);
            string line;
            // Every header line is stored before the body step, because that step reads
            // Content-Length from the headers.
            while ((line = ReadLine(stream)).Length > 0)
            {
                req.HeadersImpl.AddHttpHeaderLine(line);
            }
            ParseMessageBody(stream, req);

            return req;
        }

        /// <summary>
        /// Reads one byte at a time so nothing past the LF is consumed, which leaves the body bytes
        /// in the stream. CR bytes are dropped wherever they occur, so "Host: x\r\n" yields "Host:
        /// x". The bytes are decoded as ASCII.
        /// </summary>
        private static string ReadLine(Stream stream)
        {            
            IList<byte> bytes = new List<byte>(100);
            while (true)
            {
                int bi = stream.ReadByte();
                if (bi == -1)
                {
                    throw new IOException("Connection closed");
                }
                if (bi == 0x0a)
                {
                    break;
                }
                if (bi == 0x0d)
                {
                    continue;
                }
                bytes.Add(Convert.ToByte(bi));
            }
            byte[] lineBytes = new byte[bytes.Count];
            bytes.CopyTo(lineBytes, 0);
            string line = Encoding.ASCII.GetString(lineBytes, 0, lineBytes.Length);
            return line;
        }

        private static void ParseRequestLine(Stream stream, HttpRequest req)
        {
            string line = ReadLine(stream);
            // Accepts only GET and POST over HTTP/1.1; the second group is the raw target,
            // including any query.
            Regex r = new Regex(@"(GET|POST)\s+(\S+)\s+HTTP/1\.1");
            Match m = r.Match(line);
            if (m.Groups.Count != 3)
            {
                throw new RequestParserException(HttpStatusCode.MethodNotAllowed, "Unsupported method " + line);
            }
            string method = m.Groups[1].Value;
            string rawUrl = m.Groups[2].Value;
            // Example: "/a?x=1&y=%20b" gives Url "/a", Query "x=1&y=%20b", and parameters x="1"
            // and y=" b".
            int delim = rawUrl.IndexOf('?');
            if (delim < 0)
            {
                req.Url = rawUrl;
                req.Query = "";
            }
            else
            {
                req.Url = rawUrl.Substring(0, delim);
                req.Query = rawUrl.Substring(delim + 1);

                // Empty pieces, as after a trailing '?' or '&', carry no parameter.
                foreach (string seg in req.Query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eqIdx = seg.IndexOf('=');
                    if (eqIdx < 0)
                    {
                        // A piece with no '=' is rejected with BadRequest, while "x=" is accepted
                        // with an empty value.
                        throw new RequestParserException(HttpStatusCode.BadRequest, "Missing value for parameter " + seg);
                    }
                    string key = seg.Substring(0, eqIdx);
                    // Only the value is unescaped; the key is used as written.
                    string val = Uri.UnescapeDataString(seg.Substring(eqIdx + 1));
                    // A key that appears twice is rejected rather than overwritten.
                    if (req.Params.ContainsKey(key))
                    {
                        throw new RequestParserException(HttpStatusCode.BadRequest, "Duplicate parameter " + key);
                    }
                    req.Params[key] = val;
                }
            }
        }

        private static bool ParseHeader(Stream stream, HttpRequest req)
        {
            string line = ReadLine(stream);
            if (line.Length == 0)
            {
                return false;
            }
            req.HeadersImpl.AddHttpHeaderLine(line);
            return true;
        }        

        private static void ParseMessageBody(Stream stream, HttpRequest req)
        {
            string contentLengthStr = req.Headers.ContentLength;
            // An empty Content-Length means no body, so MessageBody keeps its empty default.
            if (contentLengthStr.Length == 0)
            {
                return;
            }
            try
            {
                int contentLength = int.Parse(contentLengthStr);
                if (contentLength < 0)
                {
                    throw new ArgumentOutOfRangeException("Content-Length");
                }
                MemoryStream messageStream = new MemoryStream();
                // The buffer is no larger than the body and is capped at 8192; for Content-Length
                // 0 it is empty and the loop is skipped.
                byte[] chunk = new byte[Math.Min(contentLength, 8192)];
                while (contentLength > 0)
                {
                    // Read may return fewer bytes than asked for, so the loop counts down what
                    // remains. Example: a 10000-byte body takes at least two reads, 8192 bytes and
                    // then 1808.
                    int readCount = stream.Read(chunk, 0, Math.Min(chunk.Length, contentLength));
                    if (readCount <= 0)
                    {
                        throw new IOException("Connection closed");
                    }
                    messageStream.Write(chunk, 0, readCount);
                    contentLength -= readCount;
                }
                req.MessageBody = messageStream.ToArray();
            }
            catch (Exception e)
            {
                // Any failure here, whether an unparsable or negative length or a connection
                // closed mid-body, becomes BadRequest with the original message appended.
                throw new RequestParserException(HttpStatusCode.BadRequest, "Invalid Content-Length=" + contentLengthStr + ": " + e.Message);
            }
        }
    }
}
