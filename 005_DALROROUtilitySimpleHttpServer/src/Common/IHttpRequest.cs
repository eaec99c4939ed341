namespace DALRORO.Utility.SimpleHttpServer.Common
{
    /// <summary>
    /// A parsed request as the server hands it to its handler.
    /// </summary>
    internal interface IHttpRequest
    {
        /// <summary>
        /// The path of the request, without the query.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// The raw text after '?', empty when there is none.
        /// </summary>
        string Query { get; }

        UrlParams Params { get; }

        IRequestHeaders Headers { get; }

        byte[] MessageBody { get; }
    }
}
