/*
 * Wraps pushed byte content with a completion hook that does nothing in the base class. The
 * snapshot variant keeps a filename and two handlers. On completion it calls the post handler with
 * success true, the filename and the snapshot handler.
 */
namespace DALRORO.Profiler.RemoteControl
{
    internal class PushedContent
    {
        public PushedContent(byte[] content)
        {
            Content = content;
        }
        public byte[] Content { get; private set; }
        public virtual void OnCompleted() { }
    }

    internal class PushedSnapshot : PushedContent
    {
        private readonly string m_Filename;
        private readonly SnapshotCompletedHandler m_SnapshotCompleted;
        private readonly PostSnapshotCompletedHandler m_PostCompleted;

        public PushedSnapshot(byte[] content, string filename, SnapshotCompletedHandler snapshotCompleted, PostSnapshotCompletedHandler postCompleted)
            : base(content)
        {
            this.m_Filename = filename;
            this.m_SnapshotCompleted = snapshotCompleted;
            this.m_PostCompleted = postCompleted;
        }
        public override void OnCompleted()
        {
            m_PostCompleted(true, m_Filename, m_SnapshotCompleted);
        }
    }
}
