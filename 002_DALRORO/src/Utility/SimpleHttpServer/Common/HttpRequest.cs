/*
 * Holds one parsed request: URL, query, parameters, headers and body. Each starts empty rather
 * than null and can be set only inside this assembly. Headers are exposed publicly as the
 * interface and internally as the concrete RequestHeaders through HeadersImpl.
 */
namespace DALRORO.Utility.SimpleHttpServer.Common
{
	internal class HttpRequest : IHttpRequest
	{
		private string m_url = "";
		public string Url
		{
			get { return m_url; }
			internal set { m_url = value; }
		}

		private string m_query = "";
		public string Query
		{
			get { return m_query; }
			internal set { m_query = value; }
		}

		private UrlParams m_params = new UrlParams();
		public UrlParams Params { get { return m_params; } }

		private RequestHeaders m_headers = new RequestHeaders();
		public IRequestHeaders Headers { get { return m_headers; } }
		internal RequestHeaders HeadersImpl { get { return m_headers; } }

		private byte[] m_messageBody = new byte[0];
		public byte[] MessageBody
		{
			get { return m_messageBody; }
			internal set { m_messageBody = value; }
		}
	}
}
