/*
 * Bundles content with its URL and content type, plus a completion callback and an opaque context.
 * The first three are fixed at construction, while Completed and Context can be reassigned.
 */
namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	class PushedContent
	{
		public static PushCompletedHandler EmptyCompletedHandler;

		public readonly string Url;
		public readonly string ContentType;
		public readonly byte[] Content;
		public PushCompletedHandler Completed;
		public object Context;

		public PushedContent(string url, string contentType,
			byte[] content, PushCompletedHandler completed,
			object context)
		{
			this.Url = url;
			this.ContentType = contentType;
			this.Content = content;
			this.Completed = completed;
			this.Context = context;
		}
	}
}
