using System;
using System.IO;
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
            StringWriter error = new StringWriter();
            TextWriter original = Console.Error;
            Console.SetError(TextWriter.Synchronized(error));
            try
            {
                Peer.Instance.Command("<bogus/>", "<message type='warning'>App: Unknown remote command: &apos;&lt;bogus/&gt;&apos;</message>");
                Assert.Throws<RuntimeException>(() => Private.EnterMethod(1, Calls.Outer));
                Calls.WaitFor(() => error.ToString().Contains("[WARN]: App: Unknown remote command: '<bogus/>'"));
            }
            finally
            {
                Console.SetError(original);
            }
            Assert.Contains("[MessageBox] ", error.ToString());
            Assert.Contains("*ERROR: App: EnterMethod: mismatching magic=00000001", error.ToString());
            Assert.DoesNotContain("[info]", error.ToString());
            Peer.Instance.WaitForPost("<message type='error'>App: EnterMethod: mismatching magic=00000001");
            Peer.Instance.WaitForPost("<message type='info'>App: InitRuntimeModule completed</message>");
        }
    }
}
