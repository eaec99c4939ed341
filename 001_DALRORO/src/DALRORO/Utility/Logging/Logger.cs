using System;
using System.Text;

namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Ordered from most to least verbose; a logger passes a message when its Level is at or below
    /// the message's level, so Off filters everything.
    /// </summary>
    internal enum LogLevel
    {
        Trace = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Off = 4
    }

    internal delegate void LogEventHandler(LogLevel level, string message);

    /// <summary>
    /// Manually created logging class
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// Caps how many exceptions of an InnerException chain Exception() writes, the outermost
        /// included; with 5, deeper inner exceptions are left out.
        /// </summary>
        private const int s_MaxInnerExceptionDump = 5;
        private LogLevel m_level = LogLevel.Info;
        private readonly string m_zone;
        private readonly LogObserver m_logObserver;

        /// <summary>
        /// You typically create you static logger object for you Zone/Class, based on a LogObserver
        /// </summary>
        /// <param name="logObserver">Instance of concrete implementation of LogObserver</param>
        /// <param name="zone">The Zone/Class you are logging for, typically just the class itself</param>
        /// <param name="level">Initial level</param>
        internal Logger(LogObserver logObserver, string zone, LogLevel level)
        {
            m_logObserver = logObserver;
            m_zone = zone;
            Level = level;
        }

        /// <summary>
        /// Simple property to get/set the filter level for your logger
        /// </summary>
        public LogLevel Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        /// <summary>
        /// Simple property to return the zone (or filter) the logger is created with
        /// </summary>
        public string Zone
        {
            get { return m_zone; }
        }

        /// <summary>
        /// Evaluates a condition and outputs a message if the condition is false
        /// </summary>
        /// <param name="condition">The condition to evaluate (where true expected)</param>
        /// <param name="format">The String.Format method will be used with format and args</param>
        /// <param name="args">The message arguments</param>
        /// <returns>false if the condition was evaluated to false; otherwise true</returns>
        public bool Assert(bool condition, string format, params object[] args)
        {
            if (condition)
                return true;

            // The format is expanded only on a failed condition, so passing asserts pay no
            // formatting cost.
            var s = string.Format(format, args);

            Assert(false, s);

            return false;
        }

        /// <summary>
        /// Evaluates a condition and outputs a message if the condition is false
        /// </summary>
        /// <param name="condition">The condition to evaluate (where true expected)</param>
        /// <param name="message">The message to display</param>
        /// <returns>false if the condition was evaluated to false; otherwise true</returns>
        public bool Assert(bool condition, string message)
        {
            if (condition)
                return true;

            // Stays "<no stack>" only if the runtime gives no stack trace.
            var callstack = "<no stack>";
            try
            {
                // The current call stack, through the callers of the failed assert.
                callstack = Environment.StackTrace ?? callstack;
            }
            catch (Exception)
            {
            }

            // Line breaks are flattened so one assert makes a single log line.
            callstack = callstack.Replace('\r', ' ').Replace('\n', ' ');

            Error("Assert failed: {0} (at {1})", message, callstack);

            return false;
        }

        /// <summary>
        /// Every message is prefixed with the zone, e.g. zone "Sampler" and "started" give
        /// "Sampler: started".
        /// </summary>
        private void RaiseLogEvent(LogLevel level, string message)
        {
            var sb = new StringBuilder();
            sb.Append(m_zone).Append(": ").Append(message);

            m_logObserver.RaiseLogEvent(level, sb.ToString());
        }

        /// <summary>
        /// Simple method to determine if trace logging is enabled on the current logger
        /// </summary>
        public bool IsTraceEnabled
        {
            // Trace is the lowest level, so only a logger set to Trace reports it.
            get { return Level <= LogLevel.Trace; }
        }

        /// <summary>
        /// Output a trace message
        /// </summary>
        /// <param name="format">The String.Format method will be used with format and args</param>
        /// <param name="args">The message arguments</param>
        public void Trace(string format, params object[] args)
        {
            if (!IsTraceEnabled)
            return;

            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Trace, s);
        }

        /// <summary>
        /// Output a trace message
        /// </summary>
        /// <param name="text">Message to output</param>
        public void Trace(string text)
        {
            if (!IsTraceEnabled)
                return;

            RaiseLogEvent(LogLevel.Trace, text);
        }

        /// <summary>
        /// Simple method to determine if informational logging is enabled on the current logger
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return Level <= LogLevel.Info; }
        }

        /// <summary>
        /// Output an informational message
        /// </summary>
        /// <param name="format">The String.Format method will be used with format and args</param>
        /// <param name="args">The message arguments</param>
        public void Info(string format, params object[] args)
        {
            if (!IsInfoEnabled)
            return;


            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Info, s);
        }

        /// <summary>
        /// Output an informational message
        /// </summary>
        /// <param name="text">Message to output</param>
        public void Info(string text)
        {
            if (!IsInfoEnabled)
                return;


            RaiseLogEvent(LogLevel.Info, text);
        }

        /// <summary>
        /// Simple method to determine if warning logging is enabled on the current logger
        /// </summary>
        public bool IsWarningEnabled
        {
            get { return Level <= LogLevel.Warning; }
        }

        /// <summary>
        /// Output a warning message
        /// </summary>
        /// <param name="format">The String.Format method will be used with format and args</param>
        /// <param name="args">The message arguments</param>
        public void Warning(string format, params object[] args)
        {
            if (!IsWarningEnabled)
                return;

            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Warning, s);
        }

        /// <summary>
        /// Output a warning message
        /// </summary>
        /// <param name="text">Message to output</param>
        public void Warning(string text)
        {
            if (!IsWarningEnabled)
                return;

            RaiseLogEvent(LogLevel.Warning, text);
        }

        /// <summary>
        ///  Simple method to determine if error logging is enabled on the current logger
        /// </summary>
        public bool ErrorLevelEnabled
        {
            get { return Level <= LogLevel.Error; }
        }

        /// <summary>
        /// Output an error message
        /// </summary>
        /// <param name="format">The String.Format method will be used with format and args</param>
        /// <param name="args">The message arguments</param>
        public void Error(string format, params object[] args)
        {
            if (!ErrorLevelEnabled)
            return;


            // A bad format string or a throwing observer is reported through Exception instead of
            // escaping to the caller.
            try
            {
                var s = string.Format(format, args);
                RaiseLogEvent(LogLevel.Error, s);
            }
            catch (Exception ex)
            {
                // The failing format string is put in the text so the faulty call can be found.
                Exception("DALRORO.Utility.Logging.Logger.Error(" + format + ")", ex);
            }
        }

        /// <summary>
        /// Output an error message
        /// </summary>
        /// <param name="text">Message to output</param>
        public void Error(string text)
        {
            if (!ErrorLevelEnabled)
                return;


            try
            {
                RaiseLogEvent(LogLevel.Error, text);
            }
            catch (Exception ex)
            {
                Exception("DALRORO.Utility.Logging.Logger.Error", ex);
            }
        }

        /// <summary>
        /// Generates an error message for an exception
        /// </summary>
        /// <param name="text">Message to output</param>
        /// <param name="ex">Exception defining the error</param>
        public void Exception(string text, Exception ex)
        {
            if (!ErrorLevelEnabled)
            return;

            // Each fallback below sends a shorter message, ending with a fixed string, so logging
            // an exception never throws to the caller.
            try
            {
                var sb = new StringBuilder();
                sb.Append(text).Append(": ");
                int n;
                for (n = 0; n < s_MaxInnerExceptionDump; n++)
                {
                    // On a chain of three exceptions this appends all three, separated by ",
                    // InnerException= ".
                    AppendExceptionInfo(sb, ex);

                    ex = ex.InnerException;
                    if (ex == null) break;

                    sb.Append(", InnerException= ");
                }

                var message = sb.ToString();
                RaiseLogEvent(LogLevel.Error, message);
            }
            catch
            {
                try
                {
                    var message = "DALRORO.Utility.Logging.Logger.Exception failed: " + text;
                    RaiseLogEvent(LogLevel.Error, message);
                }
                catch
                {
                    try
                    {
                        RaiseLogEvent(LogLevel.Error, "DALRORO.Utility.Logging.Logger.Exception failed");
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each part is guarded separately so one property that throws does not lose the others.
        /// </summary>
        private void AppendExceptionInfo(StringBuilder sb, Exception ex)
        {
            try
            {
                var type = ex.GetType().Name;
                sb.Append("[").Append(type).Append("] ");
            }
            catch
            {
            }

            try
            {
                var msg = ex.Message.Trim();
                sb.Append(msg);
            }
            catch
            {
                // Stands in when Message is null or reading it throws.
                sb.Append("[unknown exception]");
            }

            try
            {
                var stack = ex.StackTrace;

                sb.Append(" ").Append(stack);
            }
            catch
            {
            }
        }
    }
}
