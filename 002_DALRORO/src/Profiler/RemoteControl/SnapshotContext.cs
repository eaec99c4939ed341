/*
 * Holds a snapshot's filename together with its post-completion and snapshot-completion handlers.
 */
using DALRORO.Profiler;

namespace DALRORO.Profiler.RemoteControl
{

    internal class SnapshotContext
    {
        public string Filename { get; set; }
        public PostSnapshotCompletedHandler PostSnapshotCompleted { get; set; }
        public SnapshotCompletedHandler SnapshotCompleted { get; set; }
    }

}
