/*
 * Builds an HTTP response from raw bytes that a socket reader feeds in through OnDataReceived.
 * Parsing runs incrementally across calls: the status line, then header lines up to a blank line,
 * then ContentLength body bytes. When parsing completes, the body stream is rewound and an event
 * is set. GetResponseStream blocks on that event, so a consumer may ask for the body before any
 * data arrives. The parse state and the partial line buffer persist between calls, so chunks may
 * split anywhere, even in the middle of a line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using DALRORO.Utility.SimpleHttpServer.Helpers;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    internal class SimpleHttpWebResponse : IHttpWebResponse, ISimpleSocketDataReceiver
    {
        #region IHttpWebResponse Members

        public long ContentLength { get; set;}
        public HttpStatusCode StatusCode { get; private set; }
        public WebHeaderCollection Headers { get; private set; }

        public Stream GetResponseStream()
        {
            // Blocks with no time limit until OnDataReceived reports completion.
            m_ResponseWait.WaitOne();
            // Any status other than OK taken from the status line surfaces as a WebException
            // instead of a stream.
            if (StatusCode != HttpStatusCode.OK)
            {
                throw new WebException("Timeout", WebExceptionStatus.SendFailure);
            }
            return m_ResponseStream;
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            m_ResponseWait.Close();
        }
        #endregion

        private enum ParseStateType
        {
            StatusLine,
            Header,
            MessageBody
        }

        /// <summary>
        /// The event is manual-reset, so once it is set every later GetResponseStream call returns
        /// at once.
        /// </summary>
        private ManualResetEvent m_ResponseWait = new ManualResetEvent(false);
        private MemoryStream m_ResponseStream = new MemoryStream();
        /// <summary>
        /// Holds the bytes of the current status or header line until its LF arrives.
        /// </summary>
        private IList<byte> m_ParseInputBuffer = new List<byte>();
        private ParseStateType m_ParseState;

        internal SimpleHttpWebResponse()
        {
            ContentLength = 0;
            StatusCode = HttpStatusCode.OK;
            Headers = new WebHeaderCollection();
            m_ParseState = ParseStateType.StatusLine;
        }
        #region ISimpleSocketDataReceiver Members

        public bool OnDataReceived(byte[] buffer, int offset, int length)
        {
            bool ret = OnDataReceivedDo(buffer, offset, length);
            if (ret)
            {
                // Rewinds the stream so the reader starts at the first body byte.
                m_ResponseStream.Position = 0;
                m_ResponseWait.Set();
            }
            return ret;
        }

        public bool OnDataReceivedDo(byte[] buffer, int offset, int length)
        {
            // A zero-length read counts as the end of the response, which then completes with
            // whatever has been parsed.
            if (length == 0)
            {
                return true;
            }
            for (int i = 0; i < length; ++i)
            {
                byte b = buffer[offset + i];

                if (m_ParseState == ParseStateType.MessageBody)
                {
                    m_ResponseStream.WriteByte(b);
                    // Completion is checked after each byte, so bytes after the last body byte in
                    // the same buffer are not read. Example: with ContentLength 5 and the body
                    // starting at index 3 of a 12-byte buffer, the call returns at index 7 and
                    // ignores indexes 8 to 11.
                    if (m_ResponseStream.Length == ContentLength)
                    {
                        return true;
                    }
                    continue;
                }
                m_ParseInputBuffer.Add(b);
                if (b == 0x0a)
                {
                    byte[] lineBytes = new byte[m_ParseInputBuffer.Count];
                    m_ParseInputBuffer.CopyTo(lineBytes, 0);
                    // TrimEnd drops the CR and any trailing whitespace before the line is parsed.
                    string line = Encoding.UTF8.GetString(lineBytes, 0, lineBytes.Length).TrimEnd();
                    m_ParseInputBuffer.Clear();
                    switch (m_ParseState)
                    {
                        case ParseStateType.StatusLine:
                            ParseResponseStatusLine(line);
                            m_ParseState = ParseStateType.Header;
                            break;
                        case ParseStateType.Header:
                            {
                                if (line.Length > 0)
                                {
                                    ParseResponseHeader(line);
                                    break;
                                }
                                // A blank line ends the headers; with no positive Content-Length
                                // there is no body, so the response is complete here.
                                if (ContentLength <= 0)
                                {
                                    return true;
                                }
                                m_ParseState = ParseStateType.MessageBody;
                                break;
                            }
                        default:
                            throw new Exception("Unexpected parse-state " + m_ParseState);
                    }
                }
            }
            return false;
        }

        private void ParseResponseStatusLine(string line)
        {
            // Only the three-digit code in the first group is used; the reason phrase is ignored.
            Regex r = new Regex(@"HTTP/1\.1 (\d{3}) (.*)");
            Match m = r.Match(line);
            if (m.Groups.Count != 3)
            {
                throw new Exception("Unrecognized response " + line);
            }
            string code = m.Groups[1].Value;
            StatusCode = (HttpStatusCode)int.Parse(code);
        }

        private void ParseResponseHeader(string line)
        {
            // Splits at the first colon only, so "Host: a:80" gives key "Host" and value "a:80"; a
            // line without a colon is skipped.
            int delim = line.IndexOf(':');
            if (delim < 0)
            {
                return;
            }
            string key = line.Substring(0, delim).Trim();
            string val = line.Substring(delim + 1).Trim();

            Headers[key] = val;
            if (string.Equals(key, "Content-Length", StringComparison.OrdinalIgnoreCase))
            {
                // Keeps ContentLength in step with the header, since that value decides when the
                // body is complete.
                ContentLength = int.Parse(val);
            }
        }
        #endregion
    }
}
