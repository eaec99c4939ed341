using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DALRORO.Profiler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALRORO.Tests
{
    /// <summary>
    /// Plays the injected code with the handles of names.txt; Hidden is listed in hide.bin.
    /// </summary>
    static class Calls
    {
        public const int Outer = 0, Recurse = 1, Counted = 2, Hidden = 3, Inner = 4;

        /// <summary>
        /// Outer calls Recurse(3) (which sleeps at the bottom), Counted twice, and Hidden, which calls Inner.
        /// </summary>
        public static void Scenario()
        {
            Private.EnterMethod(int.MaxValue, Outer);
            Recursion(3);
            Private.EnterLeaveMethod(int.MaxValue, Counted);
            Private.EnterLeaveMethod(int.MaxValue, Counted);
            Private.EnterMethod(int.MaxValue, Hidden);
            Private.EnterMethod(int.MaxValue, Inner);
            Thread.Sleep(20);
            Private.LeaveMethod();
            Private.LeaveMethod();
            Private.LeaveMethod();
        }

        static void Recursion(int depth)
        {
            Private.EnterMethod(int.MaxValue, Recurse);
            if (depth > 1)
                Recursion(depth - 1);
            else
                Thread.Sleep(30);
            Private.LeaveMethod();
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public static string[] Reports()
        {
            return Directory.GetFiles(Runtime.ReportFolder, "*.eqlog");
        }

        public static XDocument Snapshot(bool clear)
        {
            string name = "test-" + Guid.NewGuid() + ".eqlog";
            Runtime.TakeProfileSnapshot(name, clear);
            return XDocument.Load(Path.Combine(Runtime.ReportFolder, name));
        }

        /// <summary>
        /// Calls and totaltime of the method's called-by entry for the given caller, null if absent.
        /// </summary>
        public static int[] CalledBy(XDocument report, string method, string caller)
        {
            XElement entry = report.Descendants("method").Where(m => (string)m.Attribute("name") == "DALRORO.Tests.Calls." + method)
                .Elements("called-by").FirstOrDefault(c => (string)c.Attribute("name") == "DALRORO.Tests.Calls." + caller);
            return entry == null ? null : new[] { (int)entry.Attribute("calls"), (int)entry.Attribute("totaltime") };
        }

        /// <summary>
        /// Sends a raw request to the control server and returns the status line and body.
        /// </summary>
        public static string[] Http(string requestLine)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 39471))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes(requestLine + "\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string response = new StreamReader(stream).ReadToEnd();
                int body = response.IndexOf("\r\n\r\n");
                return new[] { response.Substring(0, response.IndexOf("\r\n")), response.Substring(body + 4) };
            }
        }
    }
}
