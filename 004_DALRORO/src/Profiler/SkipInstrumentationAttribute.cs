using System;

namespace DALRORO.Profiler
{
    /// <summary>
    /// The SkipInstrumentationAttribute determines that method to which it pertains 
    /// should not be instrumentation by the profiler during instrumentation. 
    /// This can be useful if you know beforehand that a method is not 
    /// interesting to profile and if it is causing problems during instrumentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor |
        AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class SkipInstrumentationAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no settings. AllowMultiple is false, so it can be applied once per
        /// target.
        /// </summary>
        public SkipInstrumentationAttribute()
        {
        }
    }
}
