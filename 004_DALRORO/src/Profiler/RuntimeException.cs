/*
 * A profiler exception whose message always starts with a fixed prefix. Each constructor logs that
 * message, plus the inner exception when one is given, as soon as the object is built, even if it
 * is never thrown.
 */
using System;

namespace DALRORO.Profiler
{
    public class RuntimeException : System.Exception
    {
        public RuntimeException(string format, params object[] args)
            : base("DALRORO Profiler error: " + string.Format(format, args))
        {
            RuntimeLogger.Log.Error(this.Message);
        }

        public RuntimeException(string message)
            : base("DALRORO Profiler error: " + message)
        {
            RuntimeLogger.Log.Error(this.Message);
        }

        public RuntimeException(string message, System.Exception ex)
            : base("DALRORO Profiler error: " + message, ex)
        {
            RuntimeLogger.Log.Exception(this.Message, ex);
        }
    }
}
