using DALRORO.Utility.Logging;

namespace DALRORO.Utility.SimpleHttpServer
{
	internal class HttpServerHandlerWrapper : IHttpServerHandler
	{
		/// <summary>
		/// One logger shared by every wrapper instance; exceptions from the wrapped handler are
		/// logged here, not rethrown.
		/// </summary>
		private static Logger s_logger = LogManager.Instance.CreateLogger("HttpServerHandlerWrapper");
		private readonly IHttpServerHandler m_handler;

		/// <summary>
		/// Every callback forwards to the wrapped handler and swallows any exception it throws, so
		/// handler faults never reach the server's own code; a failed request is answered 500.
		/// </summary>
		public HttpServerHandlerWrapper(IHttpServerHandler handler)
		{
			m_handler = handler;
		}

		public void OnHttpServerStart(bool ok, string message)
		{
			try
			{
				m_handler.OnHttpServerStart(ok, message);
			}
			catch (System.Exception ex)
			{
				s_logger.Exception("OnHttpServerStart", ex);
			}
		}

		public void OnHttpServerStop(string message)
		{
			try
			{
				m_handler.OnHttpServerStop(message);
			}
			catch (System.Exception ex)
			{
				s_logger.Exception("OnHttpServerStop", ex);
			}
		}

		public void OnHttpServerError(string message)
		{
			try
			{
				m_handler.OnHttpServerError(message);
			}
			catch (System.Exception ex)
			{
				s_logger.Exception("OnHttpServerError", ex);
			}
		}

		public void OnHttpServerRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
		{
			try
			{
				m_handler.OnHttpServerRequest(session, request, headers);
			}
			catch (System.Exception ex)
			{
				s_logger.Exception("OnHttpServerRequest", ex);
				session.SendResponse(System.Net.HttpStatusCode.InternalServerError, ex.Message);
			}
		}
	}
}
