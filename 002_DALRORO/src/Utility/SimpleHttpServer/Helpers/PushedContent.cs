/*
 * Carries one piece of content with its URL and content type, a completion callback and a
 * caller-supplied context object.
 */
namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	internal class PushedContent
	{
        /// <summary>
        /// A shared do-nothing handler, usable as the completed argument when no notification is
        /// wanted.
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
