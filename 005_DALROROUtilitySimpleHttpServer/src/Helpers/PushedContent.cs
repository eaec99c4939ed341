/*
 * Holds one pushed item: its URL, content type and bytes, plus an optional callback and the
 * caller's context, which the callback receives.
 */
namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    internal class PushedContent
    {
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

        /// <summary>
        /// TwoWayServer uses this as the marker for no callback and skips invoking a handler equal
        /// to it.
        /// </summary>
        public static PushCompletedHandler EmptyCompletedHandler;
    }
}
