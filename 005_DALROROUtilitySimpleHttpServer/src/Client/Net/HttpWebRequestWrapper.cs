/*
 * Adapts HttpWebRequest to IHttpWebRequest by forwarding each property and call to the wrapped
 * request, with GetResponse wrapping its result in HttpWebResponseWrapper. The members are
 * explicit interface implementations, so they are reachable only through an IHttpWebRequest
 * reference.
 */
using System.Net;
using System.IO;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    internal class HttpWebRequestWrapper : IHttpWebRequest
    {
        /// <summary>
        /// The wrapped request is set once in the constructor and used by every member.
        /// </summary>
        private readonly HttpWebRequest m_Req;

        public HttpWebRequestWrapper(HttpWebRequest request)
        {
            m_Req = request;
        }

        #region IHttpWebRequest Members

        string IHttpWebRequest.Method
        {
            get
            {
                return m_Req.Method;
            }
            set
            {
                m_Req.Method = value;
            }
        }

        long IHttpWebRequest.ContentLength
        {
            get
            {
                return m_Req.ContentLength;
            }
            set
            {
                m_Req.ContentLength = value;
            }
        }

        int IHttpWebRequest.Timeout
        {
            get
            {
                return m_Req.Timeout;
            }
            set
            {
                m_Req.Timeout = value;
            }
        }

        bool IHttpWebRequest.KeepAlive
        {
            get
            {
                return m_Req.KeepAlive;
            }
            set
            {
                m_Req.KeepAlive = value;
            }
        }

        Stream IHttpWebRequest.GetRequestStream()
        {
            return m_Req.GetRequestStream();
        }

        /// <summary>
        /// Casts the platform response to HttpWebResponse and hands it to the wrapper, which closes
        /// it on Dispose.
        /// </summary>
        IHttpWebResponse IHttpWebRequest.GetResponse()
        {
            return new HttpWebResponseWrapper(m_Req.GetResponse() as HttpWebResponse);
        }

        #endregion
    }
}
