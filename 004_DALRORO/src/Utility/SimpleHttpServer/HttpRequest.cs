/*
 * Holds one parsed request: path, query parameters, headers and body. The setters are internal, so
 * RequestParser fills them and handlers read them through IHttpRequest. HeadersImpl exposes the
 * concrete RequestHeaders for AddHttpHeaderLine and ConnectionClose.
 */
using System.Net.Sockets;
using DALRORO.Utility.Logging;

namespace DALRORO.Utility.SimpleHttpServer
{
    class HttpRequest : IHttpRequest
    {
        private string m_url = "";
        private UrlParams m_params = new UrlParams();
        private RequestHeaders m_headers = new RequestHeaders();
        /// <summary>
        /// Stays an empty array when the request has no Content-Length header.
        /// </summary>
        private byte[] m_messageBody = new byte[0];


		#region IHttpRequest Members

		/// <summary>
		/// Request is for (unescaped) url.
		/// </summary>
		public string Url
        {
            get { return m_url; }
            internal set { m_url = value; }
        }
	
        public UrlParams Params
        {
            get { return m_params; }
        }

        public IRequestHeaders Headers
        {
            get { return m_headers; }
        }

        internal RequestHeaders HeadersImpl
        {
            get { return m_headers; }
        }

        public byte[] MessageBody
        {
            get { return m_messageBody; }
            internal set { m_messageBody = value; }
        }

        #endregion
    }
}
