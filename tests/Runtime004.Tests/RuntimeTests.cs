/*
 * Checks what the injected-call runtime records and how snapshots are written: registered method
 * names, per-caller call counts and times, the snapshot overloads and their clearing, origins of
 * automatic snapshots and the wrong-magic check. Each test starts after Scenario has set the
 * runtime up and ClearProfileSnapshot has zeroed the counters.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    public class RuntimeTests
    {
        public RuntimeTests()
        {
            Calls.Scenario();
            Runtime.ClearProfileSnapshot();
        }

        [Fact]
        public void FirstInjectedCallRegistersNamesAndStartsControlServer()
        {
            Assert.True(Runtime.IsProfiled);
            Calls.WaitFor(() => Runtime.IsControlServerRunning);
            Calls.Scenario();
            XDocument report = Calls.Snapshot(true);
            string[] names = report.Descendants("total").Select(t => (string)t.Attribute("name")).ToArray();
            // Hidden, listed in hide.bin, and Inner, reached only through it, get no total; the
            // others follow their handles 0 to 2.
            Assert.Equal(new[] { "DALRORO.Tests.Calls.Outer", "DALRORO.Tests.Calls.Recurse", "DALRORO.Tests.Calls.Counted" }, names);
        }

        [Fact]
        public void ReportTimesEachCallerOnceAndSkipsHiddenMethods()
        {
            Calls.Scenario();
            XDocument report = Calls.Snapshot(true);
            int[] fromOuter = Calls.CalledBy(report, "Recurse", "Outer");
            Assert.Equal(1, fromOuter[0]);
            // The 30 ms sleep at the bottom of Recurse falls within Outer's call; 25 leaves room
            // for timer rounding.
            Assert.True(fromOuter[1] >= 25, "totaltime " + fromOuter[1]);
            // Depth 3 enters Recurse three times: once from Outer and twice from itself, giving
            // calls 3 and recursion 2.
            Assert.Equal(2, Calls.CalledBy(report, "Recurse", "Recurse")[0]);
            XElement total = report.Descendants("total").Single(t => (string)t.Attribute("name") == "DALRORO.Tests.Calls.Recurse");
            Assert.Equal("3", (string)total.Attribute("calls"));
            Assert.Equal("2", (string)total.Attribute("recursion"));
            // Two EnterLeaveMethod calls count as 2 calls with a total time of 0.
            Assert.Equal(new[] { 2, 0 }, Calls.CalledBy(report, "Counted", "Outer"));
            Assert.Null(Calls.CalledBy(report, "Inner", "Hidden"));
        }

        [Fact]
        public void SnapshotOverloadsWriteReportsAndClearOnRequest()
        {
            int before = Calls.Reports().Length;
            Runtime.TakeProfileSnapshot();
            Runtime.TakeProfileSnapshot(true);
            Assert.Equal(before + 2, Calls.Reports().Length);
            Runtime.TakeProfileSnapshot("named.eqlog");
            Assert.Contains("<origin>TakeProfileSnapshot</origin>", File.ReadAllText(Path.Combine(Runtime.ReportFolder, "named.eqlog")));
            File.Delete(Path.Combine(Runtime.ReportFolder, "named.eqlog"));
            // A snapshot under a name already taken replaces that report.
            string again = "again-" + System.Guid.NewGuid() + ".eqlog";
            Runtime.TakeProfileSnapshot(again);
            Calls.Scenario();
            Runtime.TakeProfileSnapshot(again);
            // The file holds one Outer call, the count of the second snapshot under that name.
            Assert.Equal(1, Calls.CalledBy(XDocument.Load(Path.Combine(Runtime.ReportFolder, again)), "Recurse", "Outer")[0]);

            Calls.Scenario();
            Runtime.TakeProfileSnapshot(false);
            // Had the second TakeProfileSnapshot(again) not cleared, this would read 2;
            // TakeProfileSnapshot(false) leaves the 1 for the next snapshot, which clears it,
            // hence null below.
            Assert.Equal(1, Calls.CalledBy(Calls.Snapshot(true), "Recurse", "Outer")[0]);
            Assert.Null(Calls.CalledBy(Calls.Snapshot(true), "Recurse", "Outer"));

            Assert.Throws<RuntimeException>(() => Runtime.TakeProfileSnapshot("", true));
        }

        [Fact]
        public void ClearProfileSnapshotZeroesCounters()
        {
            Calls.Scenario();
            Runtime.ClearProfileSnapshot();
            Assert.Empty(Calls.Snapshot(true).Descendants("total"));
        }

        [Fact]
        public void AutoSnapshotsNameTheirOrigin()
        {
            string[] before = Calls.Reports();
            Private.TakeSnapshotAtMain();
            Private.TakeSnapshotAtOnStop();
            Private.TakeSnapshotAtApplicationEnd();
            string[] origins = Calls.Reports().Except(before)
                .Select(f => XDocument.Load(f).Descendants("origin").Single().Value).OrderBy(o => o).ToArray();
            Assert.Equal(new[] { "ApplicationEnd", "Main", "OnStop" }, origins);
        }

        [Fact]
        public void WrongMagicThrows()
        {
            // Scenario passes int.MaxValue; magic 1 is refused by both entry points.
            Assert.Throws<RuntimeException>(() => Private.EnterMethod(1, Calls.Outer));
            Assert.Throws<RuntimeException>(() => Private.EnterLeaveMethod(1, Calls.Counted));
        }
    }
}
