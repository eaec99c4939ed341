using System;
using System.Runtime.InteropServices;

namespace DALRORO.Profiler.Common
{
	/// <summary>
	/// Provides a TickCount which is fast and has 1Ms resolution
  /// Under ordinary PC-frequencies Environment.TickCount will only give times in 10ms resolution, making it
  /// hard to recognize performance-problems that are less than 8!
  /// </summary>
	public static class HiResTimer
	{
    private static timeGetTimeEntryPoint timeGetTime = null;
    private static string timeGetTimeDLLName = "";

    public enum Type { EnvironmentTickCount, QueryPerformanceCounter, timeGetTime }
    public static Type TimerType = SelectTimerType();

		private delegate int timeGetTimeEntryPoint();

		[DllImport("kernel32.dll", EntryPoint="QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[DllImport("kernel32.dll", EntryPoint="QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);
		
    [DllImport("winmm.dll", EntryPoint="timeGetTime")]
		private static extern int timeGetTime_winmm();

    [DllImport("mmtimer.dll", EntryPoint="timeGetTime")]
		private static extern int timeGetTime_mmtimer();

    [DllImport("coredll.dll", EntryPoint="timeGetTime")]
		private static extern int timeGetTime_coredll();
    
    private static Type SelectTimerType()
    {
      // On Windows CE the plain tick count is used without probing the other timers.
      if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
      {
        // Environment.TickCount in WindowsCE is much better (jitter free and more precise) than
        // the timeGetTime function in the API-bridge to the mmtimer.dll library.
        return Type.EnvironmentTickCount;
      }
      
      // Tries each library in turn; the first whose call does not throw is kept.
      if (TrySetTimeGetTime(new timeGetTimeEntryPoint(timeGetTime_winmm), "winmm") ||
          TrySetTimeGetTime(new timeGetTimeEntryPoint(timeGetTime_mmtimer), "mmtimer") ||
          TrySetTimeGetTime(new timeGetTimeEntryPoint(timeGetTime_coredll), "coredll"))
      {
        try
        {
          timeGetTimeTick0 = timeGetTime();

          long counter;
          // Spins until the counter moves; timeGetTime is used only if its first step is exactly 1
          // ms.
          do
          {
            counter = timeGetTime() - timeGetTimeTick0;
          } while (counter == 0);
          if (counter == 1)
          {
            return Type.timeGetTime;
          }
        }
        catch {}
      }

      try
      {
        long freq;
        if (QueryPerformanceFrequency(out freq))
        {
          // A frequency of 0 means no counter, and 1000 gives no gain over milliseconds, so both
          // are rejected.
          if (freq != 1000 && freq != 0)
          {
            // Good, QueryPerformanceCounter/Freq actually works - so fall-back to use QPC/QPF timer-api (see TickCount property below on how it is done)
            PerfFreq = (double)freq / 1000;
            if (QueryPerformanceCounter(out PerfTick0))
            {
              return Type.QueryPerformanceCounter;
            }
          }
        }
      }
      catch {}

      // No other timer-API works - like in WinCE 5.0 where QPF fails so give up, and return default immidiately
      return Type.EnvironmentTickCount;
    }

    private static bool TrySetTimeGetTime(timeGetTimeEntryPoint entrypoint, string name)
    {
      try
      {
        entrypoint();
        timeGetTime = entrypoint;
        timeGetTimeDLLName = name;
        return true;
      }
      catch { }
      return false;
    }

    private static double PerfFreq;
    private static long PerfTick0;
    private static int timeGetTimeTick0;
    
    public static int TickCount
		{
			get
			{
        switch (TimerType)
        {
          default : // Fast default to regular Environment.TickCount, if nothing works
            return Environment.TickCount;

          case Type.QueryPerformanceCounter :
            {
              long counter;
              if (!QueryPerformanceCounter(out counter))
              {
                // Emergency - they stopped working: go one step down in the hierarchy and use the next timer-api
                RuntimeLogger.Log.Warning("QueryPerformanceCounter(tick) failed; falling back to Environment.TickCount");
                // Switches to the tick count for all later reads too, so a failure is logged once.
                TimerType = Type.EnvironmentTickCount;
                return TickCount;
              }
              // Milliseconds since selection; going through long, the int cast wraps after about
              // 24.8 days.
              int tickCount = (int) (long) ((counter - PerfTick0) / PerfFreq);
              return tickCount;
            }

          case Type.timeGetTime: 
            {
              int counter = timeGetTime();
              // Unsigned subtraction keeps the elapsed time right across one wrap of the counter;
              // beyond Int32.MaxValue it is held at that maximum.
              uint elapsed = unchecked((uint)(counter - timeGetTimeTick0));
              if (elapsed > Int32.MaxValue) return int.MaxValue; // no negative
              return (int) elapsed;
            }
        }
			}
		}

    public static string ToString()
    {
      string msg = "";
      msg += string.Format("[{0} TickCount={1}", TimerType, TickCount);
      if (TimerType == Type.QueryPerformanceCounter)
      {
        msg += string.Format(" PerfTick0={0} PerfFreq={1}", PerfTick0, PerfFreq);
      }
      else if (TimerType == Type.timeGetTime)
      {
        msg += string.Format(" tick0={0} dll={1}", timeGetTimeTick0, timeGetTimeDLLName);
      }
      msg += "]";
      return msg;
    }
	}
}
