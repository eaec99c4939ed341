namespace DALRORO.Utility.Logging
{
  using System.Collections.Generic;

  // Handle listening to a LogManager singleton 
  internal class LogObserver
  {
    IDictionary<string, Logger> m_loggers = new Dictionary<string, Logger>(System.StringComparer.Ordinal);
    object m_loggersLock = new object();
    object m_logEventLock = new object();
    LogLevel m_filterLevel;
    LogEventHandler m_logEventHandler;

    public Logger CreateLogger(string zone)
    {
      Logger logger = this.CreateLogger(zone, LogLevel.Info);
      return logger;
    }

    public Logger CreateLogger(string zone, LogLevel level)
    {
      lock (m_loggersLock)
      {
        // Loggers are cached per zone, so a second call keeps the first call's level and ignores
        // the level passed in.
        if (!m_loggers.ContainsKey(zone))
          m_loggers[zone] = new Logger(this, zone, level);
        return m_loggers[zone];
      }
    }

    public LogLevel FilterLevel
    {
      get { return m_filterLevel; }
      set { m_filterLevel = value; }
    }

    public event LogEventHandler LogEvent
    {
      add
      {
        lock (m_logEventLock) m_logEventHandler += value;
      }
      remove
      {
        lock (m_logEventLock) m_logEventHandler -= value;
      }
    }

    internal void RaiseLogEvent(LogLevel level, string message)
    {
      // The level filter applies to every logger, on top of each logger's own Level.
      if (level < FilterLevel) return;
      if (m_logEventHandler == null) return;
      System.Delegate[] logEventHandlers;
      lock (m_logEventLock)
      {
        // A copy of the invocation list is taken under the lock, so handlers can subscribe or
        // unsubscribe while an event is being sent. The last handler may have gone since the check
        // above.
        if (m_logEventHandler == null) return;
        logEventHandlers = m_logEventHandler.GetInvocationList();
      }
      foreach (var logEventHandler in logEventHandlers)
      {
        var handler = logEventHandler as LogEventHandler;
        try
        {
          handler(level, message);
        }
        catch
        {
          try
          {
            // A handler that throws is called once more at Error level; if it fails at Error, it
            // gets no retry.
            if (level < LogLevel.Error)
              handler(LogLevel.Error, message);
          }
          catch
          {
            // Error handling must never throw exceptions
          }
        }
      }
    }
  }
}
