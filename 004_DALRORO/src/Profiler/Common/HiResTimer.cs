using System;
using System.Runtime.InteropServices;

namespace DALRORO.Profiler.Common
{
    /// <summary>
    /// Provide an alternative to Environment.TickCount that has a higher resolution than 10-50 ms.
    /// </summary>
    public static class HiResTimer
    {
        // True when Environment.TickCount is used instead of the performance counter.
        public static bool UseEnvTick = true;

        // Frequency of the performance counter.
        public static readonly long PerfFreq;

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceFrequency(out long lpFrequency);

        static HiResTimer()
        {
            // On CE the performance counter is not used, so PerfFreq stays 0 and UseEnvTick stays
            // true.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // Keep CE on Environment.TickCount.
                return;
            }

            long frequency;
            // A frequency of 1000 adds no resolution over milliseconds, and 0 would make the
            // division in TickCount invalid; either one falls back.
            if (QueryPerformanceFrequency(out frequency) && frequency != 1000L && frequency != 0)
            {
                UseEnvTick = false;
                PerfFreq = frequency;
            }
        }

        /// <summary>
        /// Get a tick count with at least 1 us resolution if possible.
        /// </summary>
        /// <returns>A tick count.</returns>
        public static int TickCount
        {
            get
            {
                if (UseEnvTick)
                {
                    // We just earlier determined to go for the slow method.
                    return Environment.TickCount;
                }
                long curvalue;
                if (!QueryPerformanceCounter(out curvalue))
                {
                    RuntimeLogger.Log.Error("QueryPerformanceCounter failed; going back to Environment.TickCount");
                    // We couldn't read it. Make a note.
                    UseEnvTick = true;
                    // UseEnvTick has just been set, so this recursive call returns
                    // Environment.TickCount and does not loop.
                    return TickCount;
                }
                // Converts to milliseconds: 3,000,000 counts at 1,000,000 Hz gives 3000. Going
                // through long truncates, and past int's range it wraps as Environment.TickCount
                // does.
                double r = (curvalue * 1000d) / PerfFreq;
                return (int)(long)r;
            }
        }
    } // class HiResTimer
} // namespace DALRORO.Profiler.Common
