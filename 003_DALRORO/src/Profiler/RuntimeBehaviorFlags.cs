/*
 * Bit flags for runtime behavior; None is zero, meaning no flag is set.
 */
using System;

namespace DALRORO.Profiler
{
	[FlagsAttribute]
	public enum RuntimeBehaviorFlags
	{
		None = 0x00,
		FeatureEnabledStatistics = 0x01,
	}
}
