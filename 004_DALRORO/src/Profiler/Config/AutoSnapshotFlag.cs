/*
 * Bit flags that can be combined, so Main, OnStop and ApplicationEnd together give 7.
 */
using System;

namespace DALRORO.Profiler.Config
{
	[Flags]
	public enum AutoSnapshotFlag : int
	{
		Main = 1,
		OnStop = 2,
		ApplicationEnd = 4
	}
}
