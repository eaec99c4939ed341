/*
 * An xunit test that drives the profiler runtime's remote control over two local TCP connections:
 * commands go to one port and messages come back on the next. Send frames a command. Receive
 * rebuilds whole messages from packets of typed records and records each packet's data size. One
 * ordered test checks snapshot reports, packet sizes, command replies and shutdown handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// Plays the desktop side of the DeviceAgentTransport stand-in: commands go as packets holding
    /// a string to the request service, messages come back on the observe service.
    /// </summary>
    public class RemoteControlTests
    {
        const int Port = 45301;
        static readonly BinaryWriter s_Request;
        static readonly BinaryReader s_Observe;

        static RemoteControlTests()
        {
            // The variable is set before Calls.Scenario runs. The connections below use this port
            // and the one after it.
            Environment.SetEnvironmentVariable("DEVICE_AGENT_TRANSPORT_PORT", Port.ToString());
            Calls.Scenario();
            s_Request = new BinaryWriter(Connect(Port).GetStream());
            s_Observe = new BinaryReader(Connect(Port + 1).GetStream());
        }

        static TcpClient Connect(int port)
        {
            // Connecting is retried every 50 ms. Attempts 0 to 99 are caught, so the 101st failure
            // propagates.
            for (int i = 0; ; i++)
            {
                try
                {
                    // A message that never comes fails the test instead of stopping the run.
                    return new TcpClient("127.0.0.1", port) { ReceiveTimeout = 30000 };
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(50);
                }
            }
        }

        static void Send(string command)
        {
            byte[] text = Encoding.Unicode.GetBytes(command);
            // The prefix counts the type byte, the Int32 text length and the text. For example,
            // 'bogus' is 10 UTF-16 bytes, so the prefix is 15, followed by type 6, then 10, then
            // the text.
            s_Request.Write(5 + text.Length);
            s_Request.Write((byte)6);
            s_Request.Write(text.Length);
            s_Request.Write(text);
        }

        /// <summary>
        /// Reads messages until one contains text and returns them all; the data bytes of each
        /// packet of the last go to sizes.
        /// </summary>
        static string Receive(string text, List<int> sizes)
        {
            StringBuilder all = new StringBuilder();
            while (true)
            {
                sizes.Clear();
                // The length starts at -1 so the loop cannot end before a type-2 record supplies
                // the message's total length.
                int length = -1;
                MemoryStream message = new MemoryStream();
                while (message.Length != length)
                {
                    byte[] body = s_Observe.ReadBytes(s_Observe.ReadInt32());
                    int size = 0;
                    for (int at = 0; at < body.Length; )
                    {
                        // Each record is a type byte followed by an Int32. Type 2 carries the
                        // total length, and any other type is followed by that many data bytes.
                        int value = BitConverter.ToInt32(body, at + 1);
                        if (body[at] == 2)
                        {
                            length = value;
                            // The length field's 4 bytes count toward the packet size that the
                            // test checks against 400.
                            size += 4;
                            at += 5;
                            continue;
                        }
                        message.Write(body, at + 5, value);
                        size += value;
                        at += 5 + value;
                    }
                    sizes.Add(size);
                }
                string received = Encoding.UTF8.GetString(message.ToArray());
                all.Append(received);
                if (received.Contains(text))
                    return all.ToString();
            }
        }

        [Fact]
        public void CommandsRunAndRepliesComeInChunksOfAtMost400Bytes()
        {
            List<int> sizes = new List<int>();
            Calls.WaitFor(() => Runtime.IsControlServerRunning);
            Calls.Scenario();
            Send("takesnapshot");
            string report = Receive("<origin>TakeProfileSnapshot</origin>", sizes);
            Assert.Contains("name='DALRORO.Tests.Calls.Recurse' param='System.Int32'", report);
            // The report must span several packets, with the first filled to exactly 400 bytes.
            Assert.True(sizes.Count > 1);
            Assert.All(sizes, size => Assert.InRange(size, 1, 400));
            Assert.Equal(400, sizes[0]);

            Send("methodtrace-on");
            Send("bogus");
            string replies = Receive("<message type='warning'>App: RemoteControlNetCF: unrecognized command bogus</message>", sizes);
            Assert.Contains("HandleCommand methodtrace-on completed", replies);
            // The valid command sent just before the bogus one must be accepted, not rejected with
            // it.
            Assert.DoesNotContain("unrecognized command methodtrace-on", replies);

            Calls.Scenario();
            Send("clearcounters");
            Receive("HandleCommand clearcounters completed", sizes);
            Send("shutdown");
            // The snapshot that follows shutdown, taken after the counters were cleared, must
            // carry no total entries. The runtime then reports shutdown as ignored.
            Assert.DoesNotContain("<total ", Receive("<origin>TakeProfileSnapshot</origin>", sizes));
            Receive("Shutdown is ignored", sizes);

            // Connected, so the auto snapshot waits until its report is sent.
            Private.TakeSnapshotAtMain();
            Receive("TakeSnapshot completed, origin=Main wait=True", sizes);
        }
    }
}
