/*
 * Per-thread stack of CallStackFrame entries. It starts with a NoMethod frame at StartTick 0 at
 * its base, and the stack is pre-sized for 30 frames.
 */
namespace DALRORO.Profiler
{
  using System.Collections.Generic;

  internal class ThreadCallStack
  {
    static int s_ThreadCallStackSize = 30;

    public readonly Stack<CallStackFrame> CallStack;

    public int HideAtRuntimeLevel;

    public ThreadCallStack(int methodCount)
    {
      CallStack = new Stack<CallStackFrame>(s_ThreadCallStackSize);
      var stackTop = new CallStackFrame { Method = MethodInfo.NoMethod, StartTick = 0 };
      CallStack.Push(stackTop);
    }
  }
}
