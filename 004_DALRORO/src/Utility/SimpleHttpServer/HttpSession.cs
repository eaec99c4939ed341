/*
 * Serves one client connection on a thread-pool thread. The constructor queues SessionThreadEntry,
 * which reads requests one after another from the socket and passes each to the handler with fresh
 * response headers. The loop stops on Connection: close, a closed stream or an error, and sends an
 * error response when parsing or handling fails. On the way out it reports the session as ended
 * through the state callback and closes the socket, first letting the client finish sending for up
 * to two seconds. SendResponse writes a status line, headers and body, and the handler can call it
 * through IHttpSession.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DALRORO.Utility.Logging;
using System.Threading;
using System.Collections.Generic;
using System.IO;

namespace DALRORO.Utility.SimpleHttpServer
{
    class HttpSession : IHttpSession
    {
        private readonly IHttpServerHandler m_handler;
        private readonly Socket m_socket;
        /// <summary>
        /// Told true when the session thread starts and false when it ends; HttpServer counts open
        /// sessions with it. May be null.
        /// </summary>
        private readonly HttpSessionStateChanged m_StateChanged;
        private static Logger s_logger = LogManager.Instance.CreateLogger("HttpSession", LogLevel.Warning);
        private object m_shutdownLock = new object();
        // ------------------------------------------------------------------------
        /// <summary>
        /// Init the HttpSession
        /// </summary>
        public HttpSession(IHttpServerHandler handler, Socket socket, HttpSessionStateChanged stateChanged)
        {
            m_handler = handler;
            m_socket = socket;
            m_StateChanged = stateChanged;

            s_logger.Info("HttpSession: m_socket.Con={0}", m_socket.Connected);

            // The session runs on its own once queued, and the caller keeps no reference to it.
            // StartThread can block here while the pool refuses work.
            ThreadPoolHelper.StartThread(SessionThreadEntry, null); // start normal except for ThreadPool issue
        }

        // ------------------------------------------------------------------------
        /// <summary>
        /// Got a session started
        /// </summary>
        public void SessionThreadEntry(object o)
        {
            s_logger.Info("SessionThreadEntry: m_socket.Con={0}", m_socket.Connected);
            // The start call comes before the try, but the matching false call sits in the
            // finally. A session that reported its start therefore reports its end even if
            // creating the stream or handling a request throws.
            if (m_StateChanged != null)
            {
                m_StateChanged(this, true);
            }
            try
            {
                // This stream does not own the socket, so disposing it at the end of the loop
                // leaves the socket for CloseSession to drain and close.
                using (NetworkStream ns = new NetworkStream(m_socket))
                {
                    while (m_socket.Connected)
                    {
                        try
                        {
                            s_logger.Info("SessionThreadEntry: parse request");
                            // Parse blocks until a whole request has arrived. When a kept-alive
                            // client closes the connection between requests, ReadLine throws
                            // IOException and the loop ends in that branch without a response.
                            HttpRequest request = RequestParser.Parse(ns);
                            if (request == null)
                                break;

                            ResponseHeaders headers = new ResponseHeaders();
                            headers.SetCookie(request.HeadersImpl.Cookies);
                            // The handler gets this session so it can reply through SendResponse.
                            // An exception it throws lands in the generic catch and yields a 500
                            // with the exception message.
                            m_handler.OnHttpServerRequest(this, request, headers);
                            // Without Connection: close, the loop waits for the next request on
                            // the same connection.
                            if (request.HeadersImpl.ConnectionClose)
                                break;
                        }
                        catch (IOException e)
                        {
                            s_logger.Warning("SessionThreadEntry: received IOException: {0}", e.Message);
                            // Connection problem, ignore
                            break;
                        }
                        catch (RequestParserException e)
                        {
                            s_logger.Exception("SessionThreadEntry: rpex", e);
                            // The parser's status is sent with its message as a UTF-8 body. For
                            // example, a POST request line gives 405 and a truncated body gives
                            // 400.
                            SendResponse(e.Status, e.Message);
                            break;
                        }
                        catch (Exception e)
                        {
                            s_logger.Exception("SessionThreadEntry: ex", e);
                            SendResponse(HttpStatusCode.InternalServerError, e.Message);
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (m_StateChanged != null)
                {
                    m_StateChanged(this, false);
                }
                CloseSession();
                s_logger.Info("SessionThreadEntry: done");
            }
        }


        // ------------------------------------------------------------------------
        private void ShutdownConnection(object unused)
        {
            s_logger.Info("ShutdownConnection, con={0}", m_socket.Connected);

            // Called by the close timer and directly at the end of CloseSession, so it usually
            // runs twice. The lock keeps the two calls from overlapping, closing an already closed
            // socket does no harm, and errors are only logged.
            lock (m_shutdownLock)
            {
                try
                {
                    if (m_socket.Connected)
                        m_socket.Shutdown(SocketShutdown.Receive);

                    // Close also ends a blocked ReadByte in CloseSession with an exception, which
                    // is how the timeout stops the drain.
                    m_socket.Close();
                }
                catch (IOException e)
                {
                    s_logger.Warning("ShutdownConnection: IOException: {0}", e.Message);
                }
                catch (Exception e)
                {
                    s_logger.Exception("ShutdownConnection", e);
                }
            }
        }


        // ------------------------------------------------------------------------
        /// <summary>
        /// Close the client connection
        /// </summary>
        private void CloseSession()
        {
            s_logger.Info("CloseSession, con={0}", m_socket.Connected);

            TimerCallback connectionTimeoutCB = new TimerCallback(ShutdownConnection);

            try
            {
                // When the socket is already disconnected, draining is skipped and only the final
                // direct ShutdownConnection call runs. This happens when SendResponse has already
                // closed the session and the finally calls CloseSession again.
                if (m_socket.Connected)
                {
                    // Flush out any incoming data sent from the client
                    //  - see http://www.developerfusion.co.uk/show/4368/5/
                    m_socket.Shutdown(SocketShutdown.Send);

                    // NOTE: by using an unrelated thread to shutdown the connection and
                    // close the socket we can ensure that all data is sent to the client.
                    using (new Timer(connectionTimeoutCB, null, s_CloseTimeout, Timeout.Infinite)) // thread has 2s to check incoming packages
                    {
                        using (NetworkStream ns = new NetworkStream(m_socket))
                        {
                            // Reads until the client closes its side (-1) or until the timer
                            // closes the socket after s_CloseTimeout, which makes ReadByte throw
                            // into the catches below.
                            while (ns.ReadByte() != -1) // loop till error or all data read (socket closed)
                            {
                                // ignore data
                            }
                        }
                    }
                }
            }
            catch (IOException e)
            {
                s_logger.Warning("CloseSession: IOException: {0}", e.Message);
                // Ignore exception, probably socket closed.
            }
            catch (Exception e)
            {
                s_logger.Exception("ShutdownConnection", e);
            }

            // Close connection for good if it isn't already...
            connectionTimeoutCB(null);
        }


        /// <summary>
        /// Milliseconds the drain may last before the timer closes the socket. The timer is
        /// disposed if the drain ends first.
        /// </summary>
        private const int s_CloseTimeout = 2000;

        // ------------------------------------------------------------------------
        public bool SendResponse(HttpStatusCode status)
        {
            // Sends the status with an empty body and Content-Length 0.
            return SendResponse(status, null);
        }

        // ------------------------------------------------------------------------
        public bool SendResponse(HttpStatusCode status, string message)
        {
            // A message becomes a UTF-8 body under the default response headers, so it goes out as
            // text/plain with Server and Last-Modified set.
            IResponseHeaders headers = new ResponseHeaders();
            byte[] content = message != null ? Encoding.UTF8.GetBytes(message) : null;
            return SendResponse(status, headers, content);
        }

        // ------------------------------------------------------------------------
        public bool SendResponse(HttpStatusCode status, IResponseHeaders headers, byte[] content)
        {
            if (content == null)
                content = new byte[0];

            // Content-Length is always overwritten with the body's byte count, so a caller's value
            // never survives; null content counts as 0.
            headers.ContentLength = content.Length.ToString();

            StringBuilder responseString = new StringBuilder();
            // The reason phrase is the enum name, so HttpStatusCode.NotFound gives "HTTP/1.1 404
            // NotFound". The header block ends with an empty CRLF line before the body.
            responseString.Append(string.Format("HTTP/1.1 {0} {1}\r\n", (int)status, status));
            responseString.Append(FormatResponseHeaders(headers));
            responseString.Append("\r\n");

            byte[] headerBytes = Encoding.UTF8.GetBytes(responseString.ToString());

            DefaultLogger.Instance.Trace("SendResponse status={0} headers={1}", status, responseString.ToString());
            try
            {
                // A new stream is created per call and does not own the socket, so the connection
                // stays open for further requests after disposal.
                using (NetworkStream ns = new NetworkStream(m_socket))
                {
                    ns.Write(headerBytes, 0, headerBytes.Length);
                    ns.Write(content, 0, content.Length);
                }
                return true;
            }
            catch (IOException e)
            {
                s_logger.Warning("SendResponse: {0}", e.Message);
                // Ignore exception, probably socket closed.
                CloseSession();   // close this connection
            }
            catch (Exception e)
            {
                s_logger.Exception("SendResponse", e);
                CloseSession(); // close this connection
            }

            // False means the write failed and the session was already closed.
            // SessionThreadEntry's finally will still run CloseSession again on the closed socket.
            return false;
        }

        private string FormatResponseHeaders(IResponseHeaders headers)
        {
            StringBuilder sb = new StringBuilder();

            // Writes "Name:Value" lines with no space after the colon, in the dictionary's order,
            // skipping empty values. Default headers plus a 5-byte body give the Server,
            // Content-Type, Last-Modified and Content-Length:5 lines.
            foreach (KeyValuePair<string, string> item in headers)
            {
                if (!String.IsNullOrEmpty(item.Value))
                {
                    sb.Append(string.Format("{0}:{1}\r\n", item.Key, item.Value));
                }
            }

            // Each non-null cookie becomes its own Set-Cookie line after the other headers,
            // including the request cookies copied in by SessionThreadEntry.
            foreach (string cookie in headers.Cookies)
            {
                if (cookie != null)
                {
                    sb.Append(string.Format("Set-Cookie:{0}\r\n", cookie));
                }
            }

            return sb.ToString();
        }
    }
}
