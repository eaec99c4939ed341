/*
 * Keeps one Logger per zone name and fans their messages out to the LogEvent subscribers. Loggers
 * call RaiseLogEvent, which drops messages below FilterLevel and then invokes each handler in
 * turn. Two separate locks guard the logger table and the handler chain, so creating loggers and
 * subscribing never wait on each other.
 */
using System;
using System.Collections.Generic;

namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Creates loggers per zone and forwards their messages to the subscribers of LogEvent.
    /// </summary>
    public class LogObserver
    {
        private LogLevel m_filterLevel;
        private LogEventHandler m_logEventHandler;
        private IDictionary<string, Logger> m_loggers = new Dictionary<string, Logger>();
        private object m_loggersLock = new object();
        private object m_logEventLock = new object();


        public Logger CreateLogger(string zone)
        {
            Logger logger = CreateLogger(zone, LogLevel.Info);
            return logger;
        }


        /// <summary>
        /// Returns the logger already registered for the zone if there is one, so level only
        /// applies on first creation. For example, CreateLogger("X", LogLevel.Error) after
        /// CreateLogger("X") gets the Info logger back unchanged.
        /// </summary>
        public Logger CreateLogger(string zone, LogLevel level)
        {
            lock (m_loggersLock)
            {
                if (!m_loggers.ContainsKey(zone))
                    m_loggers[zone] = new Logger(this, zone, level);

                return m_loggers[zone];
            }
        }


        /// <summary>
        /// This is a second filter, applied after each logger's own Level. Until it is set it holds
        /// the enum's default value.
        /// </summary>
        public LogLevel FilterLevel
        {
            get { return m_filterLevel; }
            set { m_filterLevel = value; }
        }


        public event LogEventHandler LogEvent
        {
            add
            {
                lock (m_logEventLock)
                {
                    m_logEventHandler += value;
                }
            }
            remove
            {
                lock (m_logEventLock)
                {
                    m_logEventHandler -= value;
                }
            }
        }


        internal void RaiseLogEvent(LogLevel level, string message)
        {
            if (level < FilterLevel)
                return;

            // The invocation list is copied under the lock and run outside it, so handlers can
            // subscribe or unsubscribe during a call without deadlock. A slow handler also does
            // not hold up other threads' subscriptions.
            Delegate[] handlers;
            lock (m_logEventLock)
            {
                if (m_logEventHandler == null)
                    return;

                handlers = m_logEventHandler.GetInvocationList();
            }

            foreach (Delegate d in handlers)
            {
                LogEventHandler handler = d as LogEventHandler;
                // A handler that throws is retried once with the level raised to Error, but only
                // when the original level was lower. A second failure is swallowed, so one failing
                // subscriber cannot stop the rest or reach the caller.
                try
                {
                    handler(level, message);
                }
                catch
                {
                    try
                    {
                        if (level < LogLevel.Error)
                            handler(LogLevel.Error, message);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
