using System;
using System.Linq;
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
            Peer.Instance.WaitForPost("<message type='info'>App: Profiled application &apos;" + name + "&apos; started</message>");
            Calls.Scenario();
            XElement total = Peer.Snapshot(true).Descendants("total").Single(t => (string)t.Attribute("name") == "DALRORO.Tests.Calls.Recurse");
            Assert.Equal("System.Int32", (string)total.Attribute("param"));
        }

        [Fact]
        public void ReportTimesEachCallerOnceAndSkipsHiddenMethods()
        {
            Calls.Scenario();
            XDocument report = Peer.Snapshot(true);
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
            Calls.WaitFor(() => Peer.Instance.Posted().Skip(before).Count(p => p.Contains("<origin>TakeProfileSnapshot</origin>")) == 3);
            Peer.Instance.WaitForPost("<filename>named.eqlog</filename>", before);

            Calls.Scenario();
            Runtime.TakeProfileSnapshot(false);
            Assert.Equal(1, Calls.CalledBy(Peer.Snapshot(true), "Recurse", "Outer")[0]);
            Assert.Null(Calls.CalledBy(Peer.Snapshot(true), "Recurse", "Outer"));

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
            string[] posted = Peer.Instance.Posted();
            foreach (string origin in new[] { "Main", "OnStop", "ApplicationEnd" })
                Assert.Contains(posted, p => p.Contains("<origin>" + origin + "</origin>"));
        }
    }
}
