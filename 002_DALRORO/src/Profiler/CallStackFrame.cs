using DALRORO.Profiler;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Represents an entry in a ThreadCallHistory.
    /// This per-thread call history allows full tracing of recursive calls.
    /// When a snapshot is taken, for each call a CallStackFrame shall exist no matter
    /// at what recursion level it is. The recursion level of each entry is not represented
    /// explicitly, but derived from the call tree at the time of the active call.
    /// </summary>
    internal class CallStackFrame
    {
        /// <summary>
        /// Method whose counters this frame is charged to while the call is active.
        /// </summary>
        public MethodInfo Method;
        /// <summary>
        /// Tick when the call began; shifted forward after a snapshot so that time spent blocked by
        /// the snapshot is not charged to the call.
        /// </summary>
        public int StartTick;
        /// <summary>
        /// Time already charged to nested calls. It is reset to zero when counters are cleared, so
        /// self time restarts from that point.
        /// </summary>
        public int ChildElapsed;
    }
}
