/*
 * Adapts a System.Net.HttpWebResponse to IHttpWebResponse by forwarding status, headers, length
 * and body stream. The members are explicit, so they are reached only through the interface.
 */
using System;
using DALRORO.Utility.SimpleHttpServer.Client;
using System.IO;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
	class HttpWebResponseWrapper : IHttpWebResponse
	{
		private readonly System.Net.HttpWebResponse m_Resp;

		public HttpWebResponseWrapper(System.Net.HttpWebResponse response)
		{
			m_Resp = response;
		}

		long IHttpWebResponse.ContentLength
		{
			get
			{
                return m_Resp.ContentLength;
			}
			set { }
		}

		System.Net.HttpStatusCode IHttpWebResponse.StatusCode
		{
			get { return m_Resp.StatusCode; }
		}

		System.Net.WebHeaderCollection IHttpWebResponse.Headers
		{
			get { return m_Resp.Headers; }
		}

		Stream IHttpWebResponse.GetResponseStream()
		{
			return m_Resp.GetResponseStream();
		}

		/// <summary>
		/// Closes the body stream and then the response, swallowing any exception so that disposing
		/// never throws.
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
	}
}
