/*
 * Declares the remote control contract: start and stop, state queries, and posting of log messages
 * and snapshot reports. The post-completion callback receives the success flag, the file name and
 * the caller's snapshot callback.
 */
namespace DALRORO.Profiler.RemoteControl
{
	interface IRemoteControl
	{
		void Start();

		void Stop();

		bool IsRunning { get; }

		bool IsConnected { get; }

		void PostSnapshot(string report, string filename,
			SnapshotCompletedHandler snapshotCompleted,
			PostSnapshotCompletedHandler postCompleted);

		void PostMessage(DALRORO.Utility.Logging.LogLevel level,
			string message);
	}

	public delegate void SnapshotCompletedHandler(string filename);

	public delegate void PostSnapshotCompletedHandler(bool ok,
		string filename, SnapshotCompletedHandler snapshotCompleted);
}
