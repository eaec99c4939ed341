using System;

namespace DALRORO.Profiler
{
	[FlagsAttribute]
	public enum RuntimeBehaviorFlags
	{
		FeatureEnabledStatistics = 0x01,
	}
}
