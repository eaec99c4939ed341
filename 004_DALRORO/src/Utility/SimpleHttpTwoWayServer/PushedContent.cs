/*
 * One queued push: URL, content type and bytes, plus a completion callback that receives the send
 * result and an opaque context object.
 */
namespace DALRORO.Utility.SimpleHttpTwoWayServer
{
	public delegate void PushCompletedHandler(PushedContent content, bool ok);

	public class PushedContent
	{
		/// <summary>
		/// Shared no-op callback; TwoWayServer compares against this instance and skips calling it.
		/// </summary>
		public static PushCompletedHandler EmptyCompletedHandler = delegate { };
		public readonly string Url;
		public readonly string ContentType;
		public readonly byte[] Content;
		public PushCompletedHandler Completed;
		public object Context;

		public PushedContent(string url, string contentType, byte[] content, PushCompletedHandler completed, object context)
		{
			Url = url;
			ContentType = contentType;
			Content = content;
			Completed = completed;
			Context = context;
		}
	}
}
