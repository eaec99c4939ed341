using System;
using System.Net;
using System.Text;
using DALRORO.Utility.SimpleHttpServer;
using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.Server;

namespace DALRORO.Examples
{
    /// <summary>
    /// The desktop side the Silverlight and WP7 runtimes connect to: pushes the commands typed on
    /// standard input to /observe-profiler and prints what the runtime posts to /request-to-profiler.
    /// Usage: ProfilerServer &lt;port&gt;, then type takesnapshot or clearcounters, or an empty line to end.
    /// </summary>
    class Program : IHttpTwoWayServerHandler
    {
        static void Main(string[] args)
        {
            var server = new DALRORO.Utility.SimpleHttpServer.TwoWayServer.TwoWayServer();
            server.Start(new Program(), int.Parse(args[0]));
            server.StartPush("/observe-profiler");
            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                server.Push("/observe-profiler", "text/xml; charset=\"utf-8\"", Encoding.UTF8.GetBytes("<" + line.Trim() + "/>"));
            }
            server.Stop();
        }

        public void OnHttpServerStart(bool ok, string message)
        {
            Console.WriteLine(message);
        }

        public void OnHttpServerStop(string message)
        {
            Console.WriteLine(message);
        }

        public void OnHttpServerError(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void OnHttpSessionStart(IHttpSession session)
        {
        }

        public void OnHttpSessionStop(IHttpSession session)
        {
        }

        public void OnHttpSessionRequest(IHttpSession session, IHttpRequest request, IResponseHeaders headers)
        {
            if (request.Url != "/request-to-profiler")
            {
                session.SendResponse(HttpStatusCode.NotFound);
                return;
            }
            Console.WriteLine(Encoding.UTF8.GetString(request.MessageBody));
            session.SendResponse(HttpStatusCode.OK);
        }
    }
}
