using System.Collections.Generic;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Keep an approximation of the current method's thread's call stack.
    /// </summary>
    internal class ThreadCallStack
    {
        // Give initial size to the call stack in order to avoid Stack<T>.Push from reallocating the call stack.
        static int s_ThreadCallStackSize = 30;

        /// <summary>
        /// The thread's method call stack.
        /// </summary>
        public Stack<CallStackInfo> CallStack = new Stack<CallStackInfo>(s_ThreadCallStackSize);

        /// <summary>
        /// If this thread is executing a method hidden at runtime, this is == 1, or higher for nested calls.
        /// </summary>
        public int HideAtRuntimeLevel = 0;
    }
}
