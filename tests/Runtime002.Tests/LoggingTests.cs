/*
 * Checks where the runtime reports a wrong-magic EnterMethod call: a message box line on standard
 * error, an error post to the peer, and an error line in the profiler log kept in isolated
 * storage.
 */
using System.IO;
using System.IO.IsolatedStorage;
using DALRORO.Profiler;
using Xunit;

namespace DALRORO.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Scenario uses the accepted int.MaxValue magic, so the runtime is set up before any test
        /// passes magic 1.
        /// </summary>
        public LoggingTests()
        {
            Calls.Scenario();
        }

        [Fact]
        public void LogGoesToIsolatedStorageAndPeerAndErrorsToTheMessageBox()
        {
            string error = Peer.StandardError(written => Assert.Throws<RuntimeException>(() => Private.EnterMethod(1, Calls.Outer)));
            Assert.Contains("[MessageBox] ", error);
            Assert.Contains("Not all assembly-files have been profiled together", error);
            Peer.Instance.WaitForPost("<message type='error'>App: EnterMethod: mismatching magic=00000001");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader log = new StreamReader(store.OpenFile("DALROROProfilerSilverlightLog/profiler.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("*ERROR: App: EnterMethod: mismatching magic=00000001", log.ReadToEnd());
            }
        }
    }
}
