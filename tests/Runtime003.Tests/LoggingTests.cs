/*
 * Checks how the runtime routes its log levels: warnings and errors appear on standard error,
 * errors through the message box, info only as posts to the peer, and failed asserts post their
 * call stack.
 */
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    public class LoggingTests
    {
        public LoggingTests()
        {
            Calls.Scenario();
        }

        [Fact]
        public void MessagesArePostedAndWarningsAndErrorsReachTheMessageBox()
        {
            string error = Peer.StandardError(written =>
            {
                Peer.Instance.Command("<bogus/>", "<message type='warning'>App: Unknown remote command: &apos;&lt;bogus/&gt;&apos;</message>");
                Assert.Throws<RuntimeException>(() => Private.EnterMethod(1, Calls.Outer));
                // Polled because the warning line may be written to the captured standard error
                // after Command returns.
                Calls.WaitFor(() => written.ToString().Contains("[WARN]: App: Unknown remote command: '<bogus/>'"));
            });
            Assert.Contains("[MessageBox] ", error);
            Assert.Contains("*ERROR: App: EnterMethod: mismatching magic=00000001", error);
            // InitRuntimeModule's info message is still posted to the peer below, so info is kept
            // off standard error only.
            Assert.DoesNotContain("[info]", error);
            Peer.Instance.WaitForPost("<message type='error'>App: EnterMethod: mismatching magic=00000001");
            Peer.Instance.WaitForPost("<message type='info'>App: InitRuntimeModule completed</message>");
        }

        [Fact]
        public void FailedAssertLogsItsCallers()
        {
            Peer.StandardError(written => RuntimeLogger.Log.Assert(false, "checked"));
            Peer.Instance.WaitForPost("Assert failed: checked (at ");
            Peer.Instance.WaitForPost("LoggingTests.FailedAssertLogsItsCallers");
        }
    }
}
