/*
 * Bit flags for runtime behavior; None is zero, so flags combine.
 */
namespace DALRORO.Profiler
{
    using System;

    [Flags]
    public enum RuntimeBehaviorFlags
    {
        None = 0x00,
        FeatureEnabledStatistics = 0x01
    }
}
