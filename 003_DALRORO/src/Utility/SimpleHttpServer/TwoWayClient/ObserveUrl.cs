/*
 * Event arguments for URL observation. The base carries the URL, one subclass adds the status,
 * headers and body of a completed request, and the other adds an error message. TwoWayClient's
 * workers raise them.
 */
using System;
using System.Net;

namespace DALRORO.Utility.SimpleHttpServer.TwoWayClient
{
	/// <summary>
	/// Abstract; handlers test the runtime type to tell success from error.
	/// </summary>
	abstract class ObserveUrlEventArgs : EventArgs
	{
		public ObserveUrlEventArgs(string url)
		{
			this.Url = url;
		}

		public string Url { get; private set; }
	}

	class ObserveUrlOKEventArgs : ObserveUrlEventArgs
	{
		public ObserveUrlOKEventArgs(
			string url,
			HttpStatusCode status,
			System.Net.WebHeaderCollection headers,
			byte[] content)
			: base(url)
		{
			Status = status;
			Headers = headers;
			Content = content;
		}

		public HttpStatusCode Status { get; private set; }
		public WebHeaderCollection Headers { get; private set; }
		public byte[] Content { get; private set; }
	}

	class ObserveUrlErrorEventArgs : ObserveUrlEventArgs
	{
		public ObserveUrlErrorEventArgs(
			string url,
			string error)
			: base(url)
		{
			Message = error;
		}

		public string Message { get; private set; }
	}
}
