/*
 * Sends a minimal HTTP/1.1 GET or POST by hand. Callers write the body into the stream from
 * GetRequestStream, set ContentLength to match, then call GetResponse. GetResponse puts a text
 * header block in front of the body, sends the bytes through a SimpleSocket to the URL's host and
 * port, and returns a SimpleHttpWebResponse that has been fed the reply.
 */
using System;
using System.Net;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer;
using System.IO;
using System.Text;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
	internal class SimpleHttpWebRequest : IHttpWebRequest
	{
		internal SimpleHttpWebRequest(string url)
		{
			// A malformed URL string throws here, so a bad address fails when the request is
			// created rather than when it is sent.
			this.m_Url = new Uri(url);
			Method = "GET";
			KeepAlive = true;
		}

		private readonly Uri m_Url;
		/// <summary>
		/// Collects whatever the caller writes through GetRequestStream; GetResponse reads it back
		/// whole with ToArray.
		/// </summary>
		private MemoryStream m_RequestContent = new MemoryStream();

		#region IHttpWebRequest implementation

		public long ContentLength { get; set; }

		public string Method { get; set; }

		/// <summary>
		/// Timeout in milliseconds.
		/// </summary>
		/// <remarks>
		/// Negative number means there is no timeout.
		/// If timeout occurs, the response-stream is undefined.
		/// </remarks>
		public int Timeout { get; set; }

		public bool KeepAlive { get; set; }

		public Stream GetRequestStream()
		{
			return m_RequestContent;
		}

		public IHttpWebResponse GetResponse()
		{
			var rc = m_RequestContent.ToArray();
			// ContentLength must equal the bytes written, e.g. writing 5 bytes but leaving
			// ContentLength at its default of 0 throws, while a bodiless GET with 0 passes.
			if (rc.Length != ContentLength)
			{
				throw new ProtocolViolationException("Mismatched ContentLength=" + ContentLength + " and content.length=" + rc.Length);
			}

			if (Method != "GET" && Method != "POST")
			{
				throw new NotSupportedException("Method not supported: " + Method);
			}

			var rh = new StringBuilder();
			rh.AppendFormat("{0} {1}{2} HTTP/1.1\r\n", Method, m_Url.AbsolutePath, m_Url.Query);
			rh.Append("Host:localhost\r\n");
			rh.AppendFormat("Content-Length:{0}\r\n", rc.Length);
			rh.Append("User-Agent:DALRORO SimpleHttpClient\r\n");
			rh.Append("\r\n");

			// Headers and body are joined into one array so the whole request goes out in a single
			// SendReceive call.
			var req = Encoding.UTF8.GetBytes(rh.ToString());
			byte[] request;
			using (var ms = new MemoryStream())
			{
				ms.Write(req, 0, req.Length);
				ms.Write(rc, 0, rc.Length);
				request = ms.ToArray();
			}

			var response = new SimpleHttpWebResponse();
			using (var ss = new SimpleSocket(m_Url.Host, m_Url.Port))
			{
				// The response object is passed as the receiver of incoming bytes, and Timeout is
				// handed on unchanged; the socket is disposed once the call returns.
				ss.SendReceive(request, response, Timeout);
			}
			return response;
		}

		#endregion
	}
}
