/*
 * Callback signature invoked with a single file name string.
 */
namespace DALRORO.Profiler.Common
{
	public delegate void SnapshotCompletedHandler(string filename);
}
