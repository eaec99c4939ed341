using System;
using System.Collections.Generic;

namespace DALRORO.Utility.Logging
{
  /// <summary>
  /// <see cref="LogObserver"/> is the main entity in the log composition.
  /// It keeps track of the <see cref="Logger"/> instances and it contains the <see cref="LogEventHandler"/>.
  /// </summary>
  internal class LogObserver
  {
    #region private fields

    /// <summary>
    /// One logger per zone, matched by exact ordinal name; a second request for a zone returns the
    /// first logger and ignores the new level.
    /// </summary>
    private readonly IDictionary<string, Logger> m_loggers = new Dictionary<string, Logger>(StringComparer.Ordinal);
    private readonly object m_loggersLock = new object();
    private LogLevel m_filterLevel;
    private LogEventHandler m_logEventHandler;
    private readonly object m_logEventLock = new object();

    #endregion

    #region public methods

    /// <summary>
    /// Creates a logger without specific log level and adds it to <see cref="LogObserver"/> for log output.
    /// </summary>
    /// <param name="zone">
    /// The zone that identifies the logger.
    /// </param>
    /// <returns>
    /// An initialized <see cref="Logger"/>.
    /// </returns>
    public Logger CreateLogger(string zone)
    {
      Logger logger = CreateLogger(zone, LogLevel.Info);

      return logger;
    }

    /// <summary>
    /// Creates a logger with the given log level and adds it to <see cref="LogObserver"/> for log output.
    /// </summary>
    /// <param name="zone">
    /// The zone that identifies the logger.
    /// </param>
    /// <param name="level">
    /// The default log level of the logger.
    /// </param>
    /// <returns>
    /// An initialized <see cref="Logger"/>.
    /// </returns>
    public Logger CreateLogger(string zone, LogLevel level)
    {
      lock (m_loggersLock)
      {
        if (!m_loggers.ContainsKey(zone))
          m_loggers[zone] = new Logger(this, zone, level);
        return m_loggers[zone];
      }
    }

    #endregion

    #region public properties

    /// <summary>
    /// The global log filter used.
    /// As opposed to <see cref="Logger.FilterLevel"/>, this filter applies to all logs.
    /// </summary>
    public LogLevel FilterLevel
    {
      get { return m_filterLevel; }
      set { m_filterLevel = value; }
    }

    /// <summary>
    /// Log event handler used to manage the logging behavior.
    /// You must implement this event in order to have any visible log output.
    /// </summary>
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

    #endregion

    #region internal methods

    /// <summary>
    /// Raises the log event.
    /// This method is called from the <see cref="Logger"/> instance.
    /// </summary>
    /// <param name="level">
    /// The log level of the log.
    /// </param>
    /// <param name="message">
    /// The log message.
    /// </param>
    internal void RaiseLogEvent(LogLevel level, string message)
    {
      // Levels below the global filter are dropped before the handler list is touched.
      if (level < FilterLevel)
        return;

      if (m_logEventHandler == null)
        return;

      Delegate[] handlers;

      // The invocation list is copied under the lock so handlers can be added or removed while
      // this loop runs.
      lock (m_logEventLock)
      {
        // The last handler may have gone since the check above.
        if (m_logEventHandler == null)
          return;
        handlers = m_logEventHandler.GetInvocationList(); // snapshot handler queue
      }

      foreach (Delegate handler in handlers)
      {
        LogEventHandler logHandler = handler as LogEventHandler;
        // A handler that throws is retried once at Error level, unless the message already is
        // Error or above; a second failure is swallowed so one bad handler does not stop the rest.
        try
        {
          logHandler(level, message);
        }
        catch
        {
          // the delegate failed - perhaps disk is full, so log a message about
          // it as best as possible - but ignore if that fails too
          try
          {
            if (level < LogLevel.Error)
              logHandler(LogLevel.Error, message);
          }
          catch
          {
          }
        }
      }
    }

    #endregion
  }
}
