using System;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Indicates that instrumentation should not be applied for a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
    public class SkipInstrumentationAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the method or type should not be visible at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
    public class HideAtRuntimeAttribute : Attribute
    {
    }
}
