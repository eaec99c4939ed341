/*
 * Adds report helpers to Calls: listing the .eqlog files in the runtime's report folder, taking a
 * snapshot under a fresh name and loading it as XML, and sending one raw HTTP request.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using DALRORO.Profiler;

namespace DALRORO.Tests
{
    static partial class Calls
    {
        public static string[] Reports()
        {
            return Directory.GetFiles(Runtime.ReportFolder, "*.eqlog");
        }

        public static XDocument Snapshot(bool clear)
        {
            // A GUID in the name keeps each snapshot from replacing an earlier report.
            string name = "test-" + Guid.NewGuid() + ".eqlog";
            Runtime.TakeProfileSnapshot(name, clear);
            return XDocument.Load(Path.Combine(Runtime.ReportFolder, name));
        }

        /// <summary>
        /// Sends a raw request to the control server, or another port, and returns the status line,
        /// the body and the whole head.
        /// </summary>
        public static string[] Http(string requestLine, int port = 39471)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                // Connection: close makes the server end the stream after answering, which is what
                // lets ReadToEnd return.
                byte[] request = Encoding.ASCII.GetBytes(requestLine + "\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string response = new StreamReader(stream).ReadToEnd();
                int body = response.IndexOf("\r\n\r\n");
                // For "HTTP/1.1 200 OK\r\nA: b\r\n\r\nxy" this yields the status line, "xy" and
                // the head without its blank line.
                return new[] { response.Substring(0, response.IndexOf("\r\n")), response.Substring(body + 4), response.Substring(0, body) };
            }
        }
    }
}
