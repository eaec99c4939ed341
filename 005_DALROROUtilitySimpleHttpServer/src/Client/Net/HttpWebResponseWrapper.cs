/*
 * Adapts HttpWebResponse to IHttpWebResponse by forwarding length, status, headers and the body
 * stream, and disposes by closing both the body stream and the response. The members are explicit
 * interface implementations.
 */
using System;
using System.Net;
using System.IO;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    internal class HttpWebResponseWrapper : IHttpWebResponse
    {
        /// <summary>
        /// This is the response that HttpWebRequestWrapper.GetResponse supplies, and every member
        /// reads it.
        /// </summary>
        private readonly HttpWebResponse m_Resp;

        public HttpWebResponseWrapper(HttpWebResponse response)
        {
            m_Resp = response;
        }

        #region IHttpWebResponse Members

        long IHttpWebResponse.ContentLength
        {
            get
            {
                return m_Resp.ContentLength;
            }
            set
            {
                m_Resp.ContentLength = value;
            }
        }

        HttpStatusCode IHttpWebResponse.StatusCode
        {
            get
            {
                return m_Resp.StatusCode;
            }
        }

        WebHeaderCollection IHttpWebResponse.Headers
        {
            get 
            {
                return m_Resp.Headers;
            }
        }

        Stream IHttpWebResponse.GetResponseStream()
        {
            return m_Resp.GetResponseStream();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the body stream first and then the response; any exception from either close is
        /// discarded, so disposal does not raise.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                m_Resp.GetResponseStream().Close();
                m_Resp.Close();
            }
            catch
            {
            }
        }

        #endregion
    }
}
