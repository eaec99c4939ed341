using System;
using DALRORO.Profiler;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Exception that is thrown when the profiler cause internal errors.
    /// </summary>
    public class RuntimeException : Exception
    {
        /// <summary>
        /// Creates an RuntimeException exception
        /// and logs info about the exception.
        /// </summary>
        /// <param name="format">Formatting of the message in the exception</param>
        /// <param name="args">Parameters for the message</param>
        public RuntimeException(string format, params object[] args)
            : base("DALRORO Profiler error: " + string.Format(format, args))
        {
            // The exception is logged as soon as it is constructed, even if the caller catches it
            // or never throws it.
            RuntimeLogger.Log.Error(this.Message);
        }

        /// <summary>
        /// Creates an RuntimeException exception
        /// and logs info about the exception.
        /// </summary>
        /// <param name="message">The message</param>
        public RuntimeException(string message)
            : base("DALRORO Profiler error: " + message)
        {
            RuntimeLogger.Log.Error(this.Message);
        }

        /// <summary>
        /// Creates an RuntimeException exception
        /// and logs info about the exception.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="ex">Inner exception</param>
        public RuntimeException(string message, Exception ex)
            : base("DALRORO Profiler error: " + message, ex)
        {
            // This overload logs the inner exception together with the message, which the other
            // overloads do not do.
            RuntimeLogger.Log.Exception(this.Message, ex);
        }

    }

}
