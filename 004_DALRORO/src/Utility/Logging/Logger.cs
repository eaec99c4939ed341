/*
 * Formats and filters log messages for one zone and passes them to its LogObserver. Each level
 * method first checks the logger's Level and formats only if that level is enabled. It then
 * prefixes the zone name and hands the text to the observer, which applies its own FilterLevel
 * before calling subscribers. Error, Exception and Assert wrap their work so that a failure while
 * logging falls back to simpler messages instead of throwing into the caller.
 */
using System.Text;

namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Logs messages of a zone at or above its level.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Caps how many exceptions of an inner-exception chain are written: the outer one plus up
        /// to four inner ones.
        /// </summary>
        private const int s_MaxInnerExceptionDump = 5;
        private readonly LogObserver m_logObserver;
        private readonly string m_zone;
        private LogLevel m_level = LogLevel.Info;


        /// <summary>
        /// Built by LogObserver.CreateLogger, which keeps one instance per zone name.
        /// </summary>
        internal Logger(LogObserver logObserver, string zone, LogLevel level)
        {
            m_logObserver = logObserver;
            m_zone = zone;
            Level = level;
        }


        public LogLevel Level
        {
            get { return m_level; }
            set { m_level = value; }
        }


        /// <summary>
        /// The message is formatted only on failure, so a passing assertion does no string work.
        /// The formatted text then goes through the plain Assert overload.
        /// </summary>
        public bool Assert(bool condition, string format, params object[] args)
        {
            if (condition)
                return true;

            string message = string.Format(format, args);
            Assert(false, message);
            return false;
        }


        public bool Assert(bool condition, string message)
        {
            if (condition)
                return true;

            string stack = "<no stack>";
            // The current stack, through the callers of the failed assert.
            try
            {
                stack = System.Environment.StackTrace;
            }
            catch (System.Exception)
            {
            }

            // CR and LF become spaces so the whole report stays on one log line. It is sent at
            // Error level, so it is dropped when Error is disabled, yet false is still returned.
            stack = stack.Replace('\r', ' ').Replace('\n', ' ');
            Error("Assert failed: {0} (at {1})", message, stack);
            return false;
        }


        /// <summary>
        /// Prefixes the zone: zone "HttpServer" and message "x" give "HttpServer: x".
        /// </summary>
        private void RaiseLogEvent(LogLevel level, string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(m_zone).Append(": ").Append(message);
            string text = sb.ToString();
            m_logObserver.RaiseLogEvent(level, text);
        }


        public bool IsTraceEnabled
        {
            // Each IsXEnabled test passes when Level is at or below that level in the enum's
            // order, so lowering Level enables more of the level methods.
            get { return Level <= LogLevel.Trace; }
        }

        /// <summary>
        /// The format string is applied only after the level check, so a disabled call skips
        /// string.Format entirely.
        /// </summary>
        public void Trace(string format, params object[] args)
        {
            if (!IsTraceEnabled)
                return;

            string text = string.Format(format, args);
            RaiseLogEvent(LogLevel.Trace, text);
        }

        public void Trace(string text)
        {
            if (!IsTraceEnabled)
                return;

            RaiseLogEvent(LogLevel.Trace, text);
        }


        public bool IsInfoEnabled
        {
            get { return Level <= LogLevel.Info; }
        }

        public void Info(string format, params object[] args)
        {
            if (!IsInfoEnabled)
                return;

            string text = string.Format(format, args);
            RaiseLogEvent(LogLevel.Info, text);
        }

        public void Info(string text)
        {
            if (!IsInfoEnabled)
                return;

            RaiseLogEvent(LogLevel.Info, text);
        }


        public bool IsWarningEnabled
        {
            get { return Level <= LogLevel.Warning; }
        }

        public void Warning(string format, params object[] args)
        {
            if (!IsWarningEnabled)
                return;

            string text = string.Format(format, args);
            RaiseLogEvent(LogLevel.Warning, text);
        }

        public void Warning(string text)
        {
            if (!IsWarningEnabled)
                return;

            RaiseLogEvent(LogLevel.Warning, text);
        }


        public bool ErrorLevelEnabled
        {
            get { return Level <= LogLevel.Error; }
        }

        /// <summary>
        /// Formatting runs inside the try. A bad format string or a wrong argument count is
        /// therefore reported through Exception with the format in the text, instead of throwing to
        /// the caller.
        /// </summary>
        public void Error(string format, params object[] args)
        {
            if (!ErrorLevelEnabled)
                return;

            try
            {
                string text = string.Format(format, args);
                RaiseLogEvent(LogLevel.Error, text);
            }
            catch (System.Exception e)
            {
                Exception("DALRORO.Utility.Logging.Logger.Error(" + format + ")", e);
            }
        }

        public void Error(string text)
        {
            if (!ErrorLevelEnabled)
                return;

            try
            {
                RaiseLogEvent(LogLevel.Error, text);
            }
            catch (System.Exception e)
            {
                Exception("DALRORO.Utility.Logging.Logger.Error", e);
            }
        }


        /// <summary>
        /// Logs the exception and its inner exceptions as an error.
        /// </summary>
        public void Exception(string text, System.Exception ex)
        {
            if (!ErrorLevelEnabled)
                return;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(text).Append(": ");
                // Trace: an exception A with inner B gives "text: A-message A-stack,
                // InnerException= B-message B-stack". The loop stops when no inner exception is
                // left, and after five entries otherwise. A null ex fails inside the loop and ends
                // in the fallback message below.
                for (int i = 0; i < s_MaxInnerExceptionDump; i++)
                {
                    AppendExceptionInfo(sb, ex);
                    ex = ex.InnerException;
                    if (ex == null)
                        break;

                    sb.Append(", InnerException= ");
                }

                string message = sb.ToString();
                RaiseLogEvent(LogLevel.Error, message);
            }
            catch
            {
                // Each fallback drops more of the content, the last being just a fixed string, so
                // a failure still leaves some trace and none reaches the caller.
                try
                {
                    string message = "DALRORO.Utility.Logging.Logger.Exception failed: " + text;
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
        /// Writes the message and, when present, the stack, separated by a space. Each read is
        /// guarded, so a throwing Message getter yields the type name and, failing that, a fixed
        /// placeholder.
        /// </summary>
        private void AppendExceptionInfo(StringBuilder sb, System.Exception ex)
        {
            string message = string.Empty;
            string stack = string.Empty;
            try
            {
                message = ex.Message;
            }
            catch
            {
                try
                {
                    message = ex.GetType().Name;
                }
                catch
                {
                    message = "[unknown exception]";
                }
            }

            try
            {
                stack = ex.StackTrace;
            }
            catch
            {
            }

            sb.Append(message);
            if (!string.IsNullOrEmpty(stack))
                sb.Append(" ").Append(stack);
        }
    }
}
