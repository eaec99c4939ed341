/*
 * Declares a remote channel that can be started and stopped, and that posts snapshot reports and
 * log messages.
 */
namespace DALRORO.Profiler.RemoteControl
{
    /// <summary>
    /// Carries the post result with a filename and a SnapshotCompletedHandler, the same kinds of
    /// values PostSnapshot accepts.
    /// </summary>
    public delegate void PostSnapshotCompletedHandler(bool ok, string filename,
                                                        SnapshotCompletedHandler snapshotCompleted);

    public delegate void SnapshotCompletedHandler(string filename);

    internal interface IRemoteControl
    {
        void Start();
        void Stop();
        bool IsRunning { get; }
        bool IsConnected { get; }

        void PostSnapshot(string report, string filename, SnapshotCompletedHandler snapshotCompleted,
                          PostSnapshotCompletedHandler postCompleted);

        void PostMessage(DALRORO.Utility.Logging.LogLevel level, string message);
    }
}
