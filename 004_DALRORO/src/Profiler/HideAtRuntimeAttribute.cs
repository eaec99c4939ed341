using System;

namespace DALRORO.Profiler
{
    /// <summary>
    /// The HideAtRuntimeAttribute is a way to hide methods form all tools that 
    /// collect data dynamically from the instrumented methods. It behaves like 
    /// the SkipInstrumentationAttribute during instrumentation with the exception 
    /// that it can added post instrumentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor |
        AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class HideAtRuntimeAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no settings. AllowMultiple is false, so it can be applied once per
        /// target.
        /// </summary>
        public HideAtRuntimeAttribute()
        {
        }
    }
}
