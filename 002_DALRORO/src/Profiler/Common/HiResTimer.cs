/*
 * Supplies a tick count read from Environment.TickCount and reports "Silverlight" as its name
 * through ToString.
 */
using DALRORO.Profiler.Common;
using System;

namespace DALRORO.Profiler.Common
{
	public static class HiResTimer
	{
		public enum Type
		{
			EnvironmentTickCount = 0,
			QueryPerformanceCounter = 1,
			timeGetTime = 2
		}		

		public static int TickCount => Environment.TickCount;

		public new static string ToString()
		{
			return "Silverlight";
		}
	}
}
