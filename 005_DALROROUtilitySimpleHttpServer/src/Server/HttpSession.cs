/*
 * Serves one client connection on a background thread. Requests are parsed from the stream one at
 * a time, response headers are seeded with the request's cookies, and both go to the handler,
 * which answers through SendResponse. The loop ends on a read failure, on a request asking to
 * close, or on a parse or handler error, which is first answered with a status and the error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer.Common;

namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// Serves the requests of one client on its own thread, one after another, until the client
    /// closes the connection or asks for it to be closed.
    /// </summary>
    internal class HttpSession : IHttpSession
    {
        private readonly IHttpServerHandler m_handler;
        private readonly Socket m_socket;
        private readonly NetworkStream m_stream;
        private readonly Action<HttpSession> m_ended;

        public HttpSession(IHttpServerHandler handler, Socket socket, Action<HttpSession> ended)
        {
            m_handler = handler;
            m_socket = socket;
            // The stream owns the socket, so closing the stream also closes the socket.
            m_stream = new NetworkStream(socket, true);
            m_ended = ended;
            // The thread starts inside the constructor, so OnHttpSessionStart may run before the
            // constructor has returned.
            new Thread(SessionThreadEntry) { IsBackground = true }.Start();
        }

        private void SessionThreadEntry()
        {
            m_handler.OnHttpSessionStart(this);
            try
            {
                while (true)
                {
                    try
                    {
                        HttpRequest request = RequestParser.Parse(m_stream);
                        ResponseHeaders headers = new ResponseHeaders();
                        // The request's cookies are echoed back as Set-Cookie lines unless the
                        // handler changes the list.
                        headers.SetCookie(request.HeadersImpl.Cookies);
                        m_handler.OnHttpSessionRequest(this, request, headers);
                        // This is checked after the handler returns, so the last request still
                        // gets its answer before the connection ends.
                        if (request.HeadersImpl.ConnectionClose)
                        {
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        // Connection closed by the client.
                        break;
                    }
                    catch (RequestParserException e)
                    {
                        // A malformed request is answered with the parser's status and its message
                        // as the body, and then the session ends.
                        SendResponse(e.Status, new ResponseHeaders(), Encoding.UTF8.GetBytes(e.Message));
                        break;
                    }
                    catch (Exception e)
                    {
                        SendResponse(HttpStatusCode.InternalServerError, new ResponseHeaders(), Encoding.UTF8.GetBytes(e.Message));
                        break;
                    }
                }
            }
            finally
            {
                // The order is: the stream closes, the server drops the session, then the handler
                // hears of the stop. Close may already have run from Stop or from a failed send.
                Close();
                m_ended(this);
                m_handler.OnHttpSessionStop(this);
            }
        }

        /// <summary>
        /// True while the client has not closed its side and the session is open.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    // Poll reports readable both when data waits and when the peer has closed. For
                    // example, after the client sends FIN, Poll is true and Available is 0, so
                    // this returns false.
                    return !(m_socket.Poll(0, SelectMode.SelectRead) && m_socket.Available == 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            m_stream.Close();
        }

        public bool SendResponse(HttpStatusCode status)
        {
            return SendResponse(status, new ResponseHeaders(), null);
        }

        public bool SendResponse(HttpStatusCode status, IResponseHeaders headers, byte[] content)
        {
            if (content == null)
            {
                content = new byte[0];
            }
            // Content-Length is always derived from the body, so a null body is sent with
            // Content-Length 0.
            headers.ContentLength = content.Length.ToString();

            StringBuilder response = new StringBuilder();
            response.AppendFormat("HTTP/1.1 {0} {1}\r\n", (int)status, status);
            foreach (KeyValuePair<string, string> item in headers)
            {
                // Null or empty values are skipped, so clearing a property leaves its header out.
                if (!String.IsNullOrEmpty(item.Value))
                {
                    response.AppendFormat("{0}:{1}\r\n", item.Key, item.Value);
                }
            }
            foreach (string cookie in headers.Cookies)
            {
                response.AppendFormat("Set-Cookie:{0}\r\n", cookie);
            }
            response.Append("\r\n");

            byte[] headerBytes = Encoding.UTF8.GetBytes(response.ToString());
            try
            {
                m_stream.Write(headerBytes, 0, headerBytes.Length);
                m_stream.Write(content, 0, content.Length);
                return true;
            }
            catch (Exception)
            {
                // The failed stream is closed, so the session loop's next read fails and the loop
                // ends.
                Close();
                return false;
            }
        }
    }
}
