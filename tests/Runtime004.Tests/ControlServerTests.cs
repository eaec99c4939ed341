/*
 * Exercises the runtime's HTTP control server on port 39471 through raw requests: snapshots and
 * counter clearing, refusal of bad requests, observe messages, failure when a report cannot be
 * written, GMT Last-Modified headers and repeated stop and start. The constructor runs Scenario so
 * the runtime is up, clears the counters and waits until the server reports running.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    public class ControlServerTests
    {
        public ControlServerTests()
        {
            Calls.Scenario();
            Runtime.ClearProfileSnapshot();
            Calls.WaitFor(() => Runtime.IsControlServerRunning);
        }

        [Fact]
        public void TakeSnapshotAndClearCountersAnswer200()
        {
            string[] before = Calls.Reports();
            Calls.Scenario();
            Assert.Equal("HTTP/1.1 200 OK", Calls.Http("GET /takesnapshot?clear=false HTTP/1.1")[0]);
            // clear=false left the counters alone, so the local snapshot still sees Outer's one
            // call of Recurse.
            Assert.Equal(1, Calls.CalledBy(Calls.Snapshot(false), "Recurse", "Outer")[0]);
            Assert.Equal("HTTP/1.1 200 OK", Calls.Http("GET /clearcounters HTTP/1.1")[0]);
            // After clearcounters Recurse has no called-by entry left.
            Assert.Null(Calls.CalledBy(Calls.Snapshot(false), "Recurse", "Outer"));
            // Among reports new since the start, Single requires exactly one with origin remote,
            // the one written for the HTTP request.
            string report = Calls.Reports().Except(before).Select(File.ReadAllText).Single(r => r.Contains("<origin>remote</origin>"));
            Assert.Contains("DALRORO.Tests.Calls.Recurse", report);
        }

        [Fact]
        public void BadRequestsAreRefused()
        {
            Assert.Equal("HTTP/1.1 400 BadRequest", Calls.Http("GET /unknown HTTP/1.1")[0]);
            Assert.Equal("HTTP/1.1 405 MethodNotAllowed", Calls.Http("POST /takesnapshot HTTP/1.1")[0]);
            // A parameter without a value and, next, a repeated parameter name are both rejected
            // as 400.
            Assert.Equal("HTTP/1.1 400 BadRequest", Calls.Http("GET /takesnapshot?clear HTTP/1.1")[0]);
            Assert.Equal("HTTP/1.1 400 BadRequest", Calls.Http("GET /takesnapshot?a=1&a=2 HTTP/1.1")[0]);
        }

        [Fact]
        public void ObserveReturnsPushedMessagesAndLogGoesToFile()
        {
            string[] response = Calls.Http("GET /observe HTTP/1.1");
            Assert.Equal("HTTP/1.1 200 OK", response[0]);
            // Index 1 is the body; observe answered with a message of type info.
            Assert.StartsWith("<message type='info'>", response[1]);
            Runtime.ClearProfileSnapshot();
            Assert.Contains("[info]: ProfilerRuntime: ClearProfileSnapshot: done", File.ReadAllText(Path.Combine(Runtime.ReportFolder, "profiler.log")));
        }

        [Fact]
        public void ReportThatCannotBeWrittenFailsTheRequestAndLoggingGoesOn()
        {
            // The report folder is swapped by reflection on RuntimeConfig's private static field
            // and restored in finally, so later tests write reports normally.
            FieldInfo folder = typeof(RuntimeConfig).GetField("s_ReportFolderNetFull", BindingFlags.NonPublic | BindingFlags.Static);
            object configured = folder.GetValue(null);
            // No folder can be made below a file.
            folder.SetValue(null, Path.Combine(typeof(ControlServerTests).Assembly.Location, "reports"));
            try
            {
                // ClearProfileSnapshot logs into the unusable folder; the test needs it to return
                // without throwing before the request is sent.
                Runtime.ClearProfileSnapshot();
                Assert.Equal("HTTP/1.1 500 InternalServerError", Calls.Http("GET /takesnapshot HTTP/1.1")[0]);
            }
            finally
            {
                folder.SetValue(null, configured);
            }
        }

        [Fact]
        public void LastModifiedIsGmtInAnyTimeZone()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // Clearing the cached zone data makes the local time zone be read again from the new
            // TZ value.
            TimeZoneInfo.ClearCachedData();
            try
            {
                string head = Calls.Http("GET /clearcounters HTTP/1.1")[2];
                string value = head.Split(new[] { "\r\n" }, StringSplitOptions.None).Single(h => h.StartsWith("Last-Modified:")).Substring("Last-Modified:".Length);
                DateTime lastModified = DateTime.ParseExact(value, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                // A local Tokyo time labelled GMT would sit 9 hours off and fall outside this
                // five-minute window.
                Assert.InRange(lastModified, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void StopThenStartAgainServes()
        {
            // Three rounds check that each stop frees the port so the next start can serve again.
            for (int i = 0; i < 3; i++)
            {
                Runtime.StopControlServer();
                Calls.WaitFor(() => !Runtime.IsControlServerRunning);
                Runtime.StartControlServer();
                Calls.WaitFor(() => Runtime.IsControlServerRunning);
                Assert.Equal("HTTP/1.1 200 OK", Calls.Http("GET /clearcounters HTTP/1.1")[0]);
            }
        }
    }
}
