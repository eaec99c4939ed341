/*
 * Request header set in which each named property reads or writes one header by its standard name,
 * returning an empty string when the header is absent. The parser feeds raw lines through
 * AddHttpHeaderLine. Cookie lines go to the cookie list, and every other header is stored by name,
 * so a later line replaces an earlier one whose name matches in any case.
 */
using System;
using System.Text;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	class RequestHeaders : HttpHeaders, IRequestHeaders
	{
		public string Accept
		{
			get { return GetHeaderValue("Accept"); }
			set { SetHeaderValue("Accept", value); }
		}

		public string AcceptCharset
		{
			get { return GetHeaderValue("Accept-Charset"); }
			set { SetHeaderValue("Accept-Charset", value); }
		}

		public string AcceptEncoding
		{
			get { return GetHeaderValue("Accept-Encoding"); }
			set { SetHeaderValue("Accept-Encoding", value); }
		}

		public string AcceptLanguage
		{
			get { return GetHeaderValue("Accept-Language"); }
			set { SetHeaderValue("Accept-Language", value); }
		}

		public string AcceptRanges
		{
			get { return GetHeaderValue("Accept-Ranges"); }
			set { SetHeaderValue("Accept-Ranges", value); }
		}

		public string Authorization
		{
			get { return GetHeaderValue("Authorization"); }
			set { SetHeaderValue("Authorization", value); }
		}

		public string CacheControl
		{
			get { return GetHeaderValue("Cache-Control"); }
			set { SetHeaderValue("Cache-Control", value); }
		}

		public string Connection
		{
			get { return GetHeaderValue("Connection"); }
			set { SetHeaderValue("Connection", value); }
		}

		public string ContentLength
		{
			get { return GetHeaderValue("Content-Length"); }
			set { SetHeaderValue("Content-Length", value); }
		}

		public string Date
		{
			get { return GetHeaderValue("Date"); }
			set { SetHeaderValue("Date", value); }
		}

		public string Host
		{
			get { return GetHeaderValue("Host"); }
			set { SetHeaderValue("Host", value); }
		}

		public string IfModifiedSince
		{
			get { return GetHeaderValue("If-Modified-Since"); }
			set { SetHeaderValue("If-Modified-Since", value); }
		}

		public string IfNoneMatch
		{
			get { return GetHeaderValue("If-None-Match"); }
			set { SetHeaderValue("If-None-Match", value); }
		}

		public string UserAgent
		{
			get { return GetHeaderValue("User-Agent"); }
			set { SetHeaderValue("User-Agent", value); }
		}

		/// <summary>
		/// Splits at the first colon and trims both parts, so "Host: localhost:8080" gives key
		/// "Host" and value "localhost:8080".
		/// </summary>
		public void AddHttpHeaderLine(string line)
		{
			// Pass problem lines
			int sepPos = line.IndexOf(':');
			if (sepPos < 0)
				return;

			string key = line.Substring(0, sepPos).Trim();
			string val = line.Substring(sepPos + 1).Trim();

			// Can be more than 1 cookie header
			if (key.ToLower() == "cookie")
			{
				m_cookies.Add(val);
				return;
			}

			this.SetHeaderValue(key, val);
		}

		/// <summary>
		/// True only when the Connection value is "close" in any letter case; an absent header
		/// reads as empty and gives false.
		/// </summary>
		public bool ConnectionClose
		{
			get
			{
				return this.Connection.ToLower() == "close";
			}
		}
	}
}
