/*
 * Holds one parsed request: path, raw query, decoded parameters, headers and body. Fields start as
 * empty strings, an empty parameter map and a zero-length body, so a request without a query or
 * body reads as empty, not null.
 */
using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	class HttpRequest : IHttpRequest
	{
		private string m_url = "";
		private string m_query = "";

		private UrlParams m_params = new UrlParams();

		private RequestHeaders m_headers =
			new RequestHeaders();

		private byte[] m_messageBody = new byte[0];

		public HttpRequest() { }

		public string Url
		{
			get { return m_url; }
			internal set { m_url = value; }
		}

		public string Query
		{
			get { return m_query; }
			internal set { m_query = value; }
		}

		public UrlParams Params
		{
			get { return m_params; }
		}

		public IRequestHeaders Headers
		{
			get { return m_headers; }
		}

		/// <summary>
		/// Concrete header object that the parser adds raw lines through.
		/// </summary>
		internal RequestHeaders HeadersImpl
		{
			get { return m_headers; }
		}

		public byte[] MessageBody
		{
			get { return m_messageBody; }
			internal set { m_messageBody = value; }
		}
	}

	class UrlParams : Dictionary<string, string>
	{
		public UrlParams()
			: base() { }
	}
}
