using System;
using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	/// <summary>
	/// Provides storage and validation for HTTP headers sent by the client
	/// </summary>
	internal class RequestHeaders : HttpHeaders, IRequestHeaders, IDictionary<string, string>
	{
		#region Special HTTP headers
		public string Accept { get { return GetHeaderValue("Accept"); } set { SetHeaderValue("Accept", value); } }
		public string AcceptCharset { get { return GetHeaderValue("Accept-Charset"); } set { SetHeaderValue("Accept-Charset", value); } }
		public string AcceptEncoding { get { return GetHeaderValue("Accept-Encoding"); } set { SetHeaderValue("Accept-Encoding", value); } }
		public string AcceptLanguage { get { return GetHeaderValue("Accept-Language"); } set { SetHeaderValue("Accept-Language", value); } }
		public string AcceptRanges { get { return GetHeaderValue("Accept-Ranges"); } set { SetHeaderValue("Accept-Ranges", value); } }
		public string Authorization { get { return GetHeaderValue("Authorization"); } set { SetHeaderValue("Authorization", value); } }
		public string CacheControl { get { return GetHeaderValue("Cache-Control"); } set { SetHeaderValue("Cache-Control", value); } }
		public string Connection { get { return GetHeaderValue("Connection"); } set { SetHeaderValue("Connection", value); } }
		public string ContentLength { get { return GetHeaderValue("Content-Length"); } set { SetHeaderValue("Content-Length", value); } }
		public string Date { get { return GetHeaderValue("Date"); } set { SetHeaderValue("Date", value); } }
		public string Host { get { return GetHeaderValue("Host"); } set { SetHeaderValue("Host", value); } }
		public string IfModifiedSince { get { return GetHeaderValue("If-Modified-Since"); } set { SetHeaderValue("If-Modified-Since", value); } }
		public string IfNoneMatch { get { return GetHeaderValue("If-None-Match"); } set { SetHeaderValue("If-None-Match", value); } }
		public string UserAgent { get { return GetHeaderValue("User-Agent"); } set { SetHeaderValue("User-Agent", value); } }
		#endregion

		#region Parsing methods
		/// <summary>
		/// Parses a line of headers and adds it to this collection.
		/// </summary>
		/// <param name="line">A single line representing a single header</param>
		public void AddHttpHeaderLine(string line)
		{
			int separator = line.IndexOf(':');
			// A line with no colon is ignored.
			if (separator < 0)
			{
				return;
			}

			// Only the first colon splits the line, so a value may itself contain colons, as in
			// "Host: a:80".
			string name = line.Substring(0, separator).Trim();
			string value = line.Substring(separator + 1).Trim();

			// Cookies are matched case-insensitively and gathered into a list, so repeated Cookie
			// lines are all kept while other repeated headers overwrite each other.
			if (name.ToLower() == "cookie")
			{
				m_cookies.Add(value);
			}
			else
			{
				SetHeaderValue(name, value);
			}
		}
		#endregion

		/// <summary>
		/// Indicates whether the client has specified that it want the connection to close after response is sent.
		/// </summary>
		public bool ConnectionClose
		{
			get
			{
				// Throws if no Connection header was set and GetHeaderValue returns null.
				return Connection.ToLower() == "close";
			}
		}
	}
}
