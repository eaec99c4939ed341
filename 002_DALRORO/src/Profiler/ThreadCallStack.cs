/*
 * Holds one thread's stack of call frames. The constructor pushes a frame for NoMethod at tick
 * zero, so a new stack is never empty.
 */
using DALRORO.Profiler;
using System.Collections.Generic;

namespace DALRORO.Profiler
{
	class ThreadCallStack {
		public readonly Stack<CallStackFrame> CallStack;		
		public int HideAtRuntimeLevel;
		
		static int s_ThreadCallStackSize = 30;
		
		public ThreadCallStack(int methodCount) {	
			CallStack = new Stack<CallStackFrame>(s_ThreadCallStackSize);
			
			CallStackFrame callFrame = new CallStackFrame();
			callFrame.Method = MethodInfo.NoMethod;
			callFrame.StartTick = 0;
			
			CallStack.Push( callFrame );
		}
	}
}
