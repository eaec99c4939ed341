using System;
using System.Collections.Generic;

namespace DALRORO.Utility.Logging {
    /// <summary>
    /// Represents an object that where Logger instances can be retrieved and log events can be observed. 
    /// </summary>
    class LogObserver {
        /// <summary>
        /// Gets or sets the filter log level.  Configured so all log messages are logged by default.
        /// </summary>
        public LogLevel FilterLevel
        {
            // This filter applies to every logger of this observer, in addition to each Logger's
            // own Level.
            get { return m_filterLevel; }
            set { m_filterLevel = value; }
        }

        /// <summary>
        /// Adds/removes an handler for the LogEvent event. The event may be raised by any logger. 
        /// It is guaranteed that the events are only raised by logger created by the same LogManager.
        /// </summary>
        public event LogEventHandler LogEvent
        {
            add
            {
                // Combining or removing a delegate and storing it back is not atomic, so both run
                // under a lock.
                lock (m_logEventLock) {
                    m_logEventHandler += value;
                }
            }
            remove
            {
                lock (m_logEventLock) {
                    m_logEventHandler -= value;
                }
            }
        }

        /// <summary>
        /// Create a new log for the specified zone. If the zone has already been used the
        /// existing Logger will be returned instead.
        /// </summary>
        /// <param name="zone">The logging zone to create the logger for.</param>
        /// <returns>
        /// The existing or created Logger.
        /// </returns>
        public Logger CreateLogger(string zone) {
            // A zone created through this overload starts at Info.
            Logger logger = CreateLogger(zone, LogLevel.Info);
            return logger;
        }

        /// <summary>
        /// Create a new log for the specified zone. If the zone has already been used the
        /// existing Logger will be returned instead.
        /// </summary>
        /// <param name="zone">The logging zone to create the logger for.</param>
        /// <param name="level">The loglevel to use, only used when the logger is created.</param>
        /// <returns>
        /// The existing or created Logger.
        /// </returns>
        public Logger CreateLogger(string zone, LogLevel level) {
            lock (m_loggersLock) {
                // The first call for a zone fixes its level. Later calls with another level return
                // the existing logger unchanged. Zone names are matched ordinally and
                // case-sensitively.
                if (!m_loggers.ContainsKey(zone)) {
                    m_loggers[zone] = new Logger(this, zone, level);
                }
                return m_loggers[zone];
            }
        }

        // Used internally: Raises LogEvent
        internal void RaiseLogEvent(LogLevel level, string message) {
            // Messages below FilterLevel are dropped before any handler runs.
            if (level < FilterLevel) {
                return;
            }

            if (m_logEventHandler == null) {
                // This is a quick exit without taking the lock when no handler is subscribed.
                return;
            }

            Delegate[] delegates;
            lock (m_logEventLock) {
                // The list is copied under the lock and invoked outside it. Handlers may then
                // subscribe or unsubscribe while dispatching, and a throwing handler does not stop
                // the ones after it. The last handler may have gone since the check above.
                if (m_logEventHandler == null) {
                    return;
                }
                delegates = m_logEventHandler.GetInvocationList();
            }

            foreach (Delegate d in delegates) {
                LogEventHandler handler = d as LogEventHandler;
                try {
                    handler(level, message);
                } catch {
                    // Log events must not break calling code...
                    try {
                        // Try to emit an Error message as the crash could hide a an 
                        // important error.
                        if (level < LogLevel.Error) {
                            // A failing handler gets one retry at Error level with the same
                            // message, unless the level was already Error or above. A failing
                            // retry is swallowed.
                            handler(LogLevel.Error, message);
                        }
                    } catch {
                        // There's little we can do about it at this point
                    }
                }
            }
        }

        private LogLevel m_filterLevel;


        private IDictionary<string, Logger> m_loggers = new Dictionary<string, Logger>(StringComparer.Ordinal);

        private object m_loggersLock = new object();
        private LogEventHandler m_logEventHandler;
        private object m_logEventLock = new object();
    }
}
