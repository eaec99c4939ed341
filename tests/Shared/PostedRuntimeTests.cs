/*
 * Checks the profiling runtime through its public Runtime and Private entry points, reading each
 * result back from the bodies Peer records as the runtime posts them. Reports come from
 * Peer.Snapshot, which waits for the post carrying a fresh file name and parses it as XML. Two
 * tests park one thread with a pair of ManualResetEvents, inside a console error write or inside
 * an assembly load, and check what a second thread can or cannot do meanwhile; each sets Release
 * in a finally so the parked thread can be joined.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Xml.Linq;
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// The jobs of the runtimes that post to the desktop side (002, 003), each through its own code.
    /// </summary>
    public class RuntimeTests
    {
        /// <summary>
        /// Runs the scenario so the runtime has been entered before any assertion, then clears the
        /// counters so a report taken in a test holds only that test's calls.
        /// </summary>
        public RuntimeTests()
        {
            Calls.Scenario();
            Runtime.ClearProfileSnapshot();
        }

        [Fact]
        public void FirstInjectedCallRegistersNamesAndStartsRemoteControl()
        {
            Assert.True(Runtime.IsProfiled);
            Assert.True(Runtime.IsControlServerRunning);
            string name = typeof(RuntimeTests).Assembly.GetName().Name;
            // The body is matched as raw text, so the expected message carries the XML escape
            // &apos; for each quote around the assembly name.
            Peer.Instance.WaitForPost("<message type='info'>App: Profiled application &apos;" + name + "&apos; started</message>");
            Calls.Scenario();
            // Single throws unless the cleared snapshot holds exactly one total for Recurse; its
            // param attribute names the parameter type.
            XElement total = Peer.Snapshot(true).Descendants("total").Single(t => (string)t.Attribute("name") == "DALRORO.Tests.Calls.Recurse");
            Assert.Equal("System.Int32", (string)total.Attribute("param"));
        }

        [Fact]
        public void ReportTimesEachCallerOnceAndSkipsHiddenMethods()
        {
            Calls.Scenario();
            XDocument report = Peer.Snapshot(true);
            // CalledBy gives a count and a total time for one callee under one caller, or null
            // when the report has no such pair; here Recurse is entered once from Outer.
            int[] fromOuter = Calls.CalledBy(report, "Recurse", "Outer");
            Assert.Equal(1, fromOuter[0]);
            Assert.True(fromOuter[1] >= 25, "totaltime " + fromOuter[1]);
            // The inner calls of a recursion are counted, but their time is already in the outer call.
            Assert.Equal(new[] { 2, 0 }, Calls.CalledBy(report, "Recurse", "Recurse"));
            Assert.Equal(new[] { 2, 0 }, Calls.CalledBy(report, "Counted", "Outer"));
            Assert.Null(Calls.CalledBy(report, "Inner", "Hidden"));
            XElement total = report.Descendants("total").Single(t => (string)t.Attribute("name") == "DALRORO.Tests.Calls.Recurse");
            Assert.True((int)total.Attribute("total-max") >= 25);
        }

        [Fact]
        public void SnapshotOverloadsPostReportsAndClearOnRequest()
        {
            int before = Peer.Instance.Posted().Length;
            Runtime.TakeProfileSnapshot();
            Runtime.TakeProfileSnapshot(true);
            Runtime.TakeProfileSnapshot("named.eqlog");
            // Counting only posts after before keeps earlier reports out; each of the three
            // overloads posts a report whose origin is TakeProfileSnapshot.
            Calls.WaitFor(() => Peer.Instance.Posted().Skip(before).Count(p => p.Contains("<origin>TakeProfileSnapshot</origin>")) == 3);
            Peer.Instance.WaitForPost("<filename>named.eqlog</filename>", before);

            Calls.Scenario();
            // Posting without clearing leaves the counts in place, so the next snapshot still
            // finds Recurse under Outer once; that snapshot clears, so the one after finds no
            // pair.
            Runtime.TakeProfileSnapshot(false);
            Assert.Equal(1, Calls.CalledBy(Peer.Snapshot(true), "Recurse", "Outer")[0]);
            Assert.Null(Calls.CalledBy(Peer.Snapshot(true), "Recurse", "Outer"));

            // An empty file name is refused with a RuntimeException.
            Assert.Throws<RuntimeException>(() => Runtime.TakeProfileSnapshot("", true));
        }

        [Fact]
        public void ClearProfileSnapshotZeroesCounters()
        {
            Calls.Scenario();
            Runtime.ClearProfileSnapshot();
            Assert.Empty(Peer.Snapshot(true).Descendants("total"));
        }

        [Fact]
        public void AutoSnapshotsPostTheirOriginBeforeReturning()
        {
            Private.TakeSnapshotAtMain();
            Private.TakeSnapshotAtOnStop();
            Private.TakeSnapshotAtApplicationEnd();
            // Posted is read at once, with no wait, so each of these snapshots must have been
            // recorded by the time its call returns.
            string[] posted = Peer.Instance.Posted();
            foreach (string origin in new[] { "Main", "OnStop", "ApplicationEnd" })
                Assert.Contains(posted, p => p.Contains("<origin>" + origin + "</origin>"));
        }

        [Fact]
        public void MessagesOfOtherThreadsPassWhileOneThreadIsLogging()
        {
            BlockingWriter messageBox = new BlockingWriter();
            TextWriter original = Console.Error;
            Console.SetError(messageBox);
            // This thread's error stays inside its log event, held by the MessageBox stand-in.
            Thread error = new Thread(() => { try { Private.EnterMethod(1, Calls.Outer); } catch (RuntimeException) { } });
            try
            {
                error.Start();
                // Entered shows the other thread is parked in WriteLine; the wait is bounded at
                // five seconds.
                Assert.True(messageBox.Entered.WaitOne(5000));
                int before = Peer.Instance.Posted().Length;
                Runtime.ClearProfileSnapshot();
                // This thread's message must still reach Peer while the other thread holds its log
                // event.
                Peer.Instance.WaitForPost("App: ClearProfileSnapshot begin", before);
            }
            finally
            {
                // Release comes before Join, which would otherwise never return.
                messageBox.Release.Set();
                error.Join();
                Console.SetError(original);
            }
        }

        [Fact]
        public void SecondThreadWaitsUntilFirstCallHasInitializedTheRuntime()
        {
            // A fresh copy of the runtime, as a new process has, pointed at a port where no one listens.
            HoldingContext context = new HoldingContext();
            Assembly runtime = context.LoadFromAssemblyPath(typeof(Runtime).Assembly.Location);
            // The field is set on the copy's own RuntimeConfig type, so the copy loaded in this
            // context gets port 1 while the runtime the other tests use keeps its port.
            runtime.GetType("DALRORO.Profiler.RuntimeConfig").GetField("s_ServerControlPort", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            System.Reflection.MethodInfo enter = runtime.GetType("DALRORO.Profiler.Private").GetMethod("EnterMethod");
            ThreadStart call = () => enter.Invoke(null, new object[] { int.MaxValue, Calls.Outer });
            Thread first = new Thread(call), second = new Thread(call);
            first.Start();
            try
            {
                // The first thread is inside initialization, at its first log event.
                Assert.True(context.Held.WaitOne(10000));
                second.Start();
                // A false Join after one second shows the second thread is still blocked while the
                // first is held in initialization.
                Assert.False(second.Join(1000));
            }
            finally
            {
                context.Release.Set();
                first.Join();
                second.Join();
                runtime.GetType("DALRORO.Profiler.Runtime").GetMethod("StopControlServer").Invoke(null, null);
            }
        }

        /// <summary>
        /// Holds the loading of the host's assembly, which the runtime needs at its first log event.
        /// </summary>
        class HoldingContext : AssemblyLoadContext
        {
            public readonly ManualResetEvent Held = new ManualResetEvent(false), Release = new ManualResetEvent(false);

            /// <summary>
            /// Returning null hands every name to the default context; the stub name first sets
            /// Held and then blocks the loading thread until Release, with no timeout.
            /// </summary>
            protected override Assembly Load(AssemblyName name)
            {
                if (name.Name == "DALRORO.Stubs.Silverlight")
                {
                    Held.Set();
                    Release.WaitOne();
                }
                return null;
            }
        }

        /// <summary>
        /// Holds the threads that write a line to it until released.
        /// </summary>
        class BlockingWriter : StringWriter
        {
            public readonly ManualResetEvent Entered = new ManualResetEvent(false), Release = new ManualResetEvent(false);

            /// <summary>
            /// The line itself is not kept; every writer blocks here until Release is set, and
            /// since Release is a manual reset event, writes after that pass straight through.
            /// </summary>
            public override void WriteLine(string value)
            {
                Entered.Set();
                Release.WaitOne();
            }
        }
    }
}
