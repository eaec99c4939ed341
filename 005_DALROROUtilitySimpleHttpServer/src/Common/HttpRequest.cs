/*
 * Carries one parsed request: path, raw query text, decoded parameters, headers and body; the
 * setters are internal, so the parser fills them.
 */
namespace DALRORO.Utility.SimpleHttpServer.Common
{
    internal class HttpRequest : IHttpRequest
    {
        /// <summary>
        /// The empty defaults mean a request with no query or no body yields empty values, not
        /// null.
        /// </summary>
        string m_url = "";
        public string Url
        {
            get { return m_url; }
            internal set { m_url = value; }
        }

        string m_query = "";
        public string Query
        {
            get { return m_query; }
            internal set { m_query = value; }
        }

        private UrlParams m_params = new UrlParams();
        public UrlParams Params
        {
            get { return m_params; }
        }

        private RequestHeaders m_headers = new RequestHeaders();
        public IRequestHeaders Headers
        {
            get { return m_headers; }
        }

        /// <summary>
        /// Exposes the concrete header type so the parser can add raw lines, while Headers gives
        /// callers only the interface.
        /// </summary>
        internal RequestHeaders HeadersImpl
        {
            get { return m_headers; }
        }

        byte[] m_messageBody = new byte[0];
        public byte[] MessageBody
        {
            get { return m_messageBody; }
            internal set { m_messageBody = value; }
        }
    }
}
