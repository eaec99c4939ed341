/*
 * Drives the runtime's control client from Peer, which pushes each command until a post answers
 * it, and checks the answers to a snapshot, a clear and an unknown command, also after a stop and
 * restart.
 */
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    public class RemoteControlTests
    {
        public RemoteControlTests()
        {
            Calls.Scenario();
        }

        [Fact]
        public void PushedCommandsRun()
        {
            Peer.Instance.Command("<takesnapshot/>", "<origin>DALRORO Profiler remote</origin>");
            Calls.Scenario();
            Peer.Instance.Command("<clearcounters/>", "App: ClearProfileSnapshot: done");
            Assert.Empty(Peer.Snapshot(true).Descendants("total"));
            // An unknown command is answered with a warning that quotes it, XML-escaped.
            Peer.Instance.Command("<bogus/>", "<message type='warning'>App: Unknown remote command: &apos;&lt;bogus/&gt;&apos;</message>");
        }

        [Fact]
        public void StartAfterStopObservesAgain()
        {
            Runtime.StopControlServer();
            Assert.False(Runtime.IsControlServerRunning);
            Runtime.StartControlServer();
            Assert.True(Runtime.IsControlServerRunning);
            Peer.Instance.Command("<takesnapshot/>", "<origin>DALRORO Profiler remote</origin>");
        }
    }
}
