/*
 * Parses an HTTP response byte by byte as chunks arrive through OnDataReceived. A three-state
 * parser reads the status line, then header lines, then copies exactly ContentLength body bytes
 * into a memory stream. When parsing reports completion, the stream is rewound and a manual-reset
 * event is set, which releases GetResponseStream, the call that waits on that event. StatusCode,
 * Headers and ContentLength are filled in as their lines are parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
	internal class SimpleHttpWebResponse : IHttpWebResponse, ISimpleSocketDataReceiver, IDisposable
	{
		/// <summary>
		/// States advance in this order only; the first two consume whole lines ending in '\n', the
		/// last consumes raw bytes.
		/// </summary>
		private enum ParseStateType
		{
			StatusLine,
			Header,
			MessageBody,
		}

		internal SimpleHttpWebResponse()
		{
			// Stays 0 unless a Content-Length header arrives, and 0 means the response ends at the
			// blank line after the headers.
			ContentLength = 0;
			// Acts as the default, so if the data ends before any status line (e.g. an empty first
			// chunk) GetResponseStream returns an empty stream instead of throwing.
			StatusCode = HttpStatusCode.OK;
			Headers = new WebHeaderCollection();
			m_ParseState = ParseStateType.StatusLine;
		}

		private ParseStateType m_ParseState;
		/// <summary>
		/// A manual-reset event stays set once signalled, so repeated GetResponseStream calls
		/// return at once.
		/// </summary>
		private ManualResetEvent m_ResponseWait = new ManualResetEvent(false);
		private MemoryStream m_ResponseStream = new MemoryStream();
		/// <summary>
		/// Holds the bytes of the current status or header line until its '\n' arrives.
		/// </summary>
		private IList<byte> m_ParseInputBuffer = new List<byte>();

		#region IHttpWebResponse implementation

		public long ContentLength { get; set; }

		public HttpStatusCode StatusCode { get; private set; }

		public WebHeaderCollection Headers { get; private set; }

		public Stream GetResponseStream()
		{
			// Waits with no time limit until OnDataReceived reports the response complete.
			m_ResponseWait.WaitOne();
			// Any parsed status other than 200, e.g. 404 or 201, throws here.
			if (StatusCode != HttpStatusCode.OK)
			{
				throw new WebException("Timeout", WebExceptionStatus.SendFailure);
			}
			return m_ResponseStream;
		}

		#endregion

		#region ISimpleSocketDataReceiver implementation

		public bool OnDataReceived(byte[] buffer, int offset, int length)
		{
			bool done = OnDataReceivedDo(buffer, offset, length);
			if (done)
			{
				// Rewound so the reader starts at the first body byte rather than at the end of
				// what was written.
				m_ResponseStream.Position = 0;
				m_ResponseWait.Set();
			}
			return done;
		}

		#endregion

		/// <summary>
		/// Feeds received bytes to the response parser.
		/// </summary>
		/// <returns>True when the whole response has been received.</returns>
		public bool OnDataReceivedDo(byte[] buffer, int offset, int length)
		{
			// An empty chunk counts as the end of the response, whatever state parsing has
			// reached.
			if (length == 0)
			{
				return true;
			}

			for (int i = 0; i < length; i++)
			{
				byte b = buffer[offset + i];
				if (m_ParseState == ParseStateType.MessageBody)
				{
					m_ResponseStream.WriteByte(b);
					// With ContentLength 3 and a chunk carrying 5 body bytes, this returns after
					// the third, and the remaining two are not read.
					if (m_ResponseStream.Length == ContentLength)
					{
						return true;
					}
					continue;
				}

				m_ParseInputBuffer.Add(b);
				// Lines are split on LF only; a preceding CR stays in the line until TrimEnd
				// removes it.
				if (b != '\n')
				{
					continue;
				}

				var lineBytes = new byte[m_ParseInputBuffer.Count];
				m_ParseInputBuffer.CopyTo(lineBytes, 0);
				m_ParseInputBuffer.Clear();
				// TrimEnd drops the trailing "\r" and any trailing spaces before the line is
				// parsed.
				string line = Encoding.UTF8.GetString(lineBytes, 0, lineBytes.Length).TrimEnd();

				switch (m_ParseState)
				{
					case ParseStateType.StatusLine:
						ParseResponseStatusLine(line);
						m_ParseState = ParseStateType.Header;
						break;
					case ParseStateType.Header:
						// The blank line ends the headers: the body state is entered only if a
						// positive Content-Length was seen, otherwise the response is complete.
						if (line.Length > 0)
						{
							ParseResponseHeader(line);
						}
						else if (ContentLength > 0)
						{
							m_ParseState = ParseStateType.MessageBody;
						}
						else
						{
							return true;
						}
						break;
					default:
						throw new Exception("Unexpected parse-state " + m_ParseState);
				}
			}
			return false;
		}

		private void ParseResponseStatusLine(string line)
		{
			// Group 1 holds the three-digit code, e.g. "HTTP/1.1 404 Not Found" yields "404"; the
			// pattern is not anchored, so leading text is tolerated.
			var regex = new Regex("HTTP/1\\.1 (\\d{3}) (.*)");
			var match = regex.Match(line);
			// A line that fails to match yields a single group, so it is refused here before its
			// code is parsed.
			if (match.Groups.Count != 3)
			{
				throw new Exception("Unrecognized response " + line);
			}
			string code = match.Groups[1].Value;
			// The regex guarantees three digits, so the parse cannot fail; a code with no named
			// enum member still casts.
			StatusCode = (HttpStatusCode)int.Parse(code);
		}

		private void ParseResponseHeader(string line)
		{
			int separator = line.IndexOf(':');
			if (separator < 0)
			{
				return;
			}

			string name = line.Substring(0, separator).Trim();
			string value = line.Substring(separator + 1).Trim();
			// A repeated header name replaces the earlier value through the indexer.
			Headers[name] = value;
			// The name is compared in any letter case, as HTTP header names are.
			if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
			{
				// A non-numeric value throws FormatException out of the parser.
				ContentLength = int.Parse(value);
			}
		}

		public void Dispose()
		{
			m_ResponseWait.Close();
		}
	}
}
