using System;
using System.IO;
using System.Net;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.Client.Net;


namespace DALRORO.Utility.SimpleHttpServer.Client {
    /// <summary>
    /// Implement client requests to <see cref="HttpServer">HTTP Server</see>
    /// or to any other <see>HTTP Server</see>
    /// </summary>
    class HttpClient : IHttpClient {
        const bool s_defaultKeepAlive = true;
        /// <summary>
        /// The timeout is 5000 milliseconds, applied to each request unless RequestTimeout is
        /// changed.
        /// </summary>
        const int s_defaultRequestTimeout = 5000;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClient"/> class
        /// </summary>
        public HttpClient() {
            RequestTimeout = s_defaultRequestTimeout;
            KeepAlive = s_defaultKeepAlive;
        }

        /// <summary>
        /// Gets or sets timeout for HTTP requestor.
        /// </summary>
        /// <value>Timeout in milliseconds.</value>
        /// <remarks>
        /// Default value is <c>5000</c> milliseconds (i.e. 5 seconds)
        /// </remarks>
        public int RequestTimeout {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets <b>Keep-Alive</b> flag for HTTP protocol.
        /// </summary>
        /// <value>Keep-Alive flag</value>
        public bool KeepAlive {
            get;
            set;
        }

        /// <summary>
        /// Performs a GET request
        /// </summary>
        /// <param name="addr">Destination address</param>
        /// <param name="url">URL to request</param>
        /// <returns>Completion code</returns>
        /// <exception cref="ThreadInterruptedException"/>
        /// <exception cref="WebException"/>
        /// <remarks>
        /// Content of response is ignored. This is useful for verify
        /// existance of resources like pages or images.
        /// </remarks>
        public HttpStatusCode Get(HttpAddress addr, string url) {
            WebHeaderCollection headers;
            byte[] response;
            // Headers and body are discarded, and only the status code is returned.
            return Get(addr, url, out headers, out response);
        }

        /// <summary>
        /// Performs a GET request and receive headers along with the response
        /// </summary>
        /// <param name="addr">Destination address</param>
        /// <param name="url">URL to request</param>
        /// <param name="headers">Response headers</param>
        /// <param name="content">Response content</param>
        /// <returns>Completion code</returns>
        /// <exception cref="ThreadInterruptedException"/>
        /// <exception cref="WebException"/>
        public HttpStatusCode Get(HttpAddress addr, string url, out WebHeaderCollection headers, out byte[] content) {
            return PerformHttpRequest(addr, url, "GET", null, out headers, out content);
        }

        /// <summary>
        /// Posts a request to web form
        /// </summary>
        /// <param name="addr">HTTP Server address</param>
        /// <param name="url">Url to the forum</param>
        /// <param name="requestContent">Form content of the request</param>
        /// <returns>Web request completion code</returns>
        /// <exception cref="ThreadInterruptedException"/>
        /// <exception cref="WebException"/>
        public HttpStatusCode Post(HttpAddress addr, string url, byte[] requestContent) {
            WebHeaderCollection headers;
            byte[] content;
            return Post(addr, url, requestContent, out headers, out content);
        }

        /// <summary>
        /// Posts a request to web form with headers
        /// </summary>
        /// <param name="addr">HTTP Server address</param>
        /// <param name="url">Url to the forum</param>
        /// <param name="requestContent">Form content of the request</param>
        /// <param name="headers">Headers</param>
        /// <param name="content">Content of response</param>
        /// <returns>Web request completion code</returns>
        /// <exception cref="ThreadInterruptedException"/>
        /// <exception cref="WebException"/>
        public HttpStatusCode Post(HttpAddress addr, string url, byte[] requestContent, out WebHeaderCollection headers, out byte[] content) {
            return PerformHttpRequest(addr, url, "POST", requestContent, out headers, out content);
        }

        HttpStatusCode PerformHttpRequest(HttpAddress addr, string url, string method, byte[] requestContent, out WebHeaderCollection headers, out byte[] content) {
            var webUri = string.Format("http://{0}:{1}{2}", addr.Host, addr.Port, url);

            // Failures reach the caller as exceptions, with no retry.
            try {
                var request = HttpWebRequestFactory.Create(webUri);
                request.Timeout = RequestTimeout;
                request.Method = method;
                request.KeepAlive = KeepAlive;

                // A null body, as for GET, sends neither content nor a length. Otherwise the
                // length is set before the body is written.
                if (requestContent != null) {
                    request.ContentLength = requestContent.Length;
                    // Disposing the writer closes the request stream, which ends the body before
                    // the response is requested.
                    using (var requestStream = new BinaryWriter(request.GetRequestStream())) {
                        requestStream.Write(requestContent);
                    }
                }

                // The response is disposed after its status is read. The headers object handed out
                // stays referenced.
                using (var response = request.GetResponse()) {
                    headers = response.Headers;
                    using (var responseStream = new BinaryReader(response.GetResponseStream())) {
                        // ContentLength decides how many bytes are read. ReadBytes returns fewer
                        // if the stream ends early; a response without a length (-1) is read to
                        // its end.
                        if (response.ContentLength < 0) {
                            var body = new MemoryStream();
                            responseStream.BaseStream.CopyTo(body);
                            content = body.ToArray();
                        } else
                            content = responseStream.ReadBytes((int)response.ContentLength);
                    }
                    return response.StatusCode;
                }
            } catch (Exception ex) {
                throw ex;
            }
        }
    }
}
