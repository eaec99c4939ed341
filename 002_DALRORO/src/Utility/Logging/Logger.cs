using System;
using System.Text;

namespace DALRORO.Utility.Logging {
    /// <summary>
    /// A logger for a single logging zone.
    /// </summary>
    class Logger {
        /// <summary>
        /// Gets the <see cref="LogLevel"/> for the logger, all messages which 
        /// has a log level less than this level will be ignored.
        /// </summary>
        public LogLevel Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        /// <summary>
        /// Gets the zone for the logger.
        /// </summary>
        public string Zone
        {
            get { return m_zone; }
        }

        /// <summary>
        /// Assert a condition and fails (logs an error and returns false) if the condition is not met.
        /// </summary>
        /// <param name="condition">The boolean condition that needs to be 'true'.</param>
        /// <param name="format">The format string</param>
        /// <param name="args">Optionally the arguments for the format string</param>
        /// <returns>
        /// Returns the 'condition' value.
        /// </returns>
        public bool Assert(bool condition, string format, params object[] args) {
            // Formatting happens only on failure, so a passing assert costs no string work.
            if (condition) {
                return true;
            }

            // A format and argument mismatch throws FormatException to the caller here.
            var message = string.Format(format, args);
            Assert(false, message);
            return false;
        }

        /// <summary>
        /// Assert a condition and fails (logs an error and returns false) if the condition is not met.
        /// </summary>
        /// <param name="condition">The boolean condition that needs to be 'true'.</param>
        /// <param name="message">The message which will be logged.</param>
        /// <returns>
        /// Returns the 'condition' value.
        /// </returns>
        public bool Assert(bool condition, string message) {
            if (condition) {
                return true;
            }

            var trace = "<no stack>";
            // The current stack, through the callers of the failed assert.
            try {
                trace = Environment.StackTrace;
            } catch (Exception) {
            }

            // Make sure it's as single-line as possible
            trace = trace.Replace('\r', ' ').Replace('\n', ' ');

            // Example output is "Assert failed: count was 0 (at ...)".
            const string text = "Assert failed: {0} (at {1})";
            // Message and trace go in as arguments, not as the format, so braces inside them
            // cannot break formatting. Assert still returns false when Error logging is disabled.
            Error(text, message, trace);
            return false;
        }

		#region Log levels

        // Helper used by logging methods to format and raise the message
        private void RaiseLogEvent(LogLevel level, string message) {
            // Each message is prefixed with the zone. Zone "Net" and "timeout" give "Net:
            // timeout".
            StringBuilder s = new StringBuilder();
            s.Append(m_zone).Append(": ").Append(message);
            m_logObserver.RaiseLogEvent(level, s.ToString());
        }

        /// <summary>
		/// Returns whether the logger zone and level are enabled for Trace logging.
		/// Used by methods that may construct expensive string representations for logging.
		/// </summary>
		public bool IsTraceEnabled {
			get {
				// Each level check compares with <=, so lowering Level enables more levels.
				return (Level <= LogLevel.Trace);
			}
		}

        /// <summary>
        /// Logs a formattable text message to the Trace level.
        /// <seealso href="DALRORO.Utility.LogLevel.Trace" />
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public void Trace(string format, params object[] args) {
            // The level is checked before string.Format so disabled levels pay no formatting cost.
            if (!IsTraceEnabled) {
                return;
            }

            // For Trace, Info and Warning a format error propagates to the caller. Only Error
            // catches it.
            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Trace, s);
        }

        /// <summary>
        /// Logs a text message to the Trace level.
        /// <seealso href="DALRORO.Utility.LogLevel.Trace" />
        /// </summary>
        /// <param name="text">The message to log.</param>
        public void Trace(string text) {
            if (!IsTraceEnabled) {
                return;
            }

            RaiseLogEvent(LogLevel.Trace, text);
        }
		/// <summary>
		/// Returns whether the logger zone and level are enabled for Info logging.
		/// Used by methods that may construct expensive string representations for logging.
		/// </summary>
		public bool IsInfoEnabled {
			get {
				return (Level <= LogLevel.Info);
			}
		}

        /// <summary>
        /// Logs a formattable text message to the Info level.
        /// <seealso href="DALRORO.Utility.LogLevel.Info" />
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public void Info(string format, params object[] args) {
            if (!IsInfoEnabled) {
                return;
            }

            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Info, s);
        }

        /// <summary>
        /// Logs a text message to the Info level
        /// <seealso href="DALRORO.Utility.LogLevel.Info" />
        /// </summary>
        /// <param name="text">The message to log.</param>
        public void Info(string text) {
            if (!IsInfoEnabled) {
                return;
            }

            RaiseLogEvent(LogLevel.Info, text);
        }

		/// <summary>
		/// Returns whether the logger zone and level are enabled for Warning logging.
		/// Used by methods that may construct expensive string representations for logging.
		/// </summary>
		public bool IsWarningEnabled {
			get {
				return (Level <= LogLevel.Warning);
			}
		}
        /// <summary>
        /// Logs a formattable text message to the Warning level.
        /// <seealso href="DALRORO.Utility.LogLevel.Warning" />
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public void Warning(string format, params object[] args) {
            if (!IsWarningEnabled) {
                return;
            }

            var s = string.Format(format, args);
            RaiseLogEvent(LogLevel.Warning, s);
        }

        /// <summary>
        /// Logs a text message to the Warning level
        /// <seealso href="DALRORO.Utility.LogLevel.Warning" />
        /// </summary>
        /// <param name="text">The message to log.</param>
        public void Warning(string text) {
            if (!IsWarningEnabled) {
                return;
            }

            RaiseLogEvent(LogLevel.Warning, text);
        }
		/// <summary>
		/// Returns whether the logger zone and level are enabled for Error logging.
		/// Used by methods that may construct expensive string representations for logging.
		/// </summary>
		public bool ErrorLevelEnabled {
			get {
				return (Level <= LogLevel.Error);
			}
		}
        /// <summary>
        /// Logs a formattable text message to the Error level.
        /// <seealso href="DALRORO.Utility.LogLevel.Error" />
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public void Error(string format, params object[] args) {
            if (!ErrorLevelEnabled) {
                return;
            }

            try {
                var s = string.Format(format, args);
                RaiseLogEvent(LogLevel.Error, s);
            } catch (Exception ex) {
                // Example: format "{1}" with one argument logs "...Logger.Error({1}):
                // [FormatException] ..." with the raw format string.
                Exception("DALRORO.Utility.Logging.Logger.Error(" + format + ")", ex);
            }
        }

        /// <summary>
        /// Logs a text message to the Error level
        /// <seealso href="DALRORO.Utility.LogLevel.Error" />
        /// </summary>
        /// <param name="text">The message to log.</param>
        public void Error(string text) {
            if (!ErrorLevelEnabled) {
                return;
            }

            try {
                // Handler exceptions are already caught in LogObserver. This catch covers failures
                // while building or raising the message.
                RaiseLogEvent(LogLevel.Error, text);
            } catch (Exception ex) {
                // Make logging crash resistant
                Exception("DALRORO.Utility.Logging.Logger.Error", ex);
            }
        }

        /// <summary>
        /// Logs an exception to the Error level together with an custom message
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="ex">The ex.</param>
        public void Exception(string text, Exception ex) {
            if (!ErrorLevelEnabled) {
                return;
            }

            // There are three fallbacks in turn: the full dump, then the text with a prefix, then
            // a fixed string.
            try {
                StringBuilder sb = new StringBuilder();
                sb.Append(text).Append(": ");
                // Up to 5 exceptions of the inner chain are written, joined by ", InnerException=
                // ". Deeper ones are dropped.
                int i;
                for (i = 0; i < c_MaxInnerExceptionDump; i++)
                {
                    AppendExceptionInfo(sb, ex);
                    // A null ex fails here and ends in the fallback message.
                    ex = ex.InnerException;
                    if (ex == null)
                    {
                        break;
                    }
                    sb.Append(", InnerException= ");
                }
                var textToLog = sb.ToString();
                RaiseLogEvent(LogLevel.Error, textToLog);
            } catch {
                // The logging shouldn't crash the functionallity
                try {
                    var t = "DALRORO.Utility.Logging.Logger.Exception failed: " + text;
                    RaiseLogEvent(LogLevel.Error, t);
                } catch {
                    try {
                        RaiseLogEvent(LogLevel.Error, "DALRORO.Utility.Logging.Logger.Exception failed");
                    } catch {
                        // no recovery possible
                    }
                }
            }
        }
        #endregion Log levels

        #region Private part

        private void AppendExceptionInfo(StringBuilder sb, Exception ex) {
            try {
                // Each part is guarded on its own, so a throwing Message or StackTrace still
                // leaves the other parts in the text.
                var et = ex.GetType().Name;
                sb.Append("[").Append(et).Append("] ");
            } catch {
                // No big deal.
            }

            try {
                var msg = ex.Message.Trim();
                sb.Append(msg);
            } catch {
                sb.Append("[unknown exception]");
            }

            try {
                var stk = ex.StackTrace;
                // An exception that was never thrown has a null StackTrace, and appending null
                // adds nothing.
                sb.Append(" ").Append(stk);
            } catch {
                // no big deal
            }
        }
        #endregion Private part

        /// <summary>
        /// Loggers are created through LogObserver.CreateLogger, which keeps one Logger per zone.
        /// </summary>
        internal Logger(LogObserver logObserver, string zone, LogLevel level) {
            m_logObserver = logObserver;
            m_zone = zone;
            // The level passed in replaces the Info set by the field initializer.
            Level = level;
        }



        private const int c_MaxInnerExceptionDump = 5;

        private readonly LogObserver m_logObserver;
        private readonly string m_zone;
        private LogLevel m_level = LogLevel.Info;
    }
}
