/*
 * Checks the simple HTTP client and request parser against hand-written traffic. Serve gives each
 * client test a one-shot loopback server thread: it accepts a single connection, consumes the
 * request head and lets the test's callback write the raw answer. This lets the client's handling
 * of missing lengths and timeouts be driven byte for byte.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRORO.Utility.SimpleHttpServer.Client;
using DALRORO.Utility.SimpleHttpServer.Common;
using Xunit;

namespace DALRORO.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void RequestHeaderNamesMatchInAnyCase()
        {
            // The lowercase content-length header must still be read as the body length, here 3
            // bytes giving abc.
            HttpRequest request = RequestParser.Parse(new MemoryStream(Encoding.ASCII.GetBytes("POST /x HTTP/1.1\r\ncontent-length: 3\r\n\r\nabc")));
            Assert.Equal("abc", Encoding.ASCII.GetString(request.MessageBody));
        }

        /// <summary>
        /// Serves one connection on a new loopback port: reads the request head, then hands the
        /// stream to answer.
        /// </summary>
        static Thread Serve(out HttpAddress address, Action<NetworkStream> answer)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = new HttpAddress("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Reading byte by byte stops exactly at the blank line, leaving any body
                    // unread for answer.
                    for (string head = ""; !head.EndsWith("\r\n\r\n"); )
                        head += (char)stream.ReadByte();
                    answer(stream);
                }
                listener.Stop();
            });
            server.Start();
            return server;
        }

        [Fact]
        public void ResponseWithoutLengthIsReadToItsEnd()
        {
            HttpAddress address;
            Thread server = Serve(out address, stream =>
            {
                // No Content-Length here, so the client can only find the body's end when the
                // server closes the connection after answer returns.
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\nhello");
                stream.Write(response, 0, response.Length);
            });
            WebHeaderCollection headers;
            byte[] content;
            Assert.Equal(HttpStatusCode.OK, new HttpClient().Get(address, "/x", out headers, out content));
            Assert.Equal("hello", Encoding.ASCII.GetString(content));
            server.Join();
        }

        [Fact]
        public void SlowAnswerTimesOutAndItsConnectionIsClosed()
        {
            HttpAddress address;
            bool closed = false;
            Thread server = Serve(out address, stream =>
            {
                // The 1000 ms delay outlasts the client's 300 ms RequestTimeout, so Get throws
                // before any byte arrives.
                Thread.Sleep(1000);
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello");
                stream.Write(response, 0, response.Length);
                stream.ReadTimeout = 5000;
                try
                {
                    // A read of 0 bytes means the client closed its side after timing out; an
                    // IOException leaves closed false.
                    closed = stream.Read(new byte[1], 0, 1) == 0;
                }
                catch (IOException)
                {
                }
            });
            Assert.Throws<WebException>(() => new HttpClient { RequestTimeout = 300 }.Get(address, "/slow"));
            server.Join();
            Assert.True(closed);
        }
    }
}
