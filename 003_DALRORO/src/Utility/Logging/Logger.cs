/*
 * Writes messages for one zone. Each level's methods check the logger's own Level, format the
 * text, prefix it with the zone and pass it to the owning LogObserver, which applies its
 * FilterLevel and calls the subscribed handlers. Error and Exception keep failures from escaping:
 * a formatting error is reported again through Exception, and Exception falls back to shorter
 * fixed messages when building its text fails. Assert reports a false condition as an error with
 * the current stack trace and returns the condition's value.
 */
namespace DALRORO.Utility.Logging
{
  using System;
  using System.Text;

  internal class Logger
  {
    /// <summary>
    /// This is the most exceptions Exception writes: the outer one plus up to four inner ones.
    /// Deeper ones are dropped.
    /// </summary>
    const int s_MaxInnerExceptionDump = 5;
    readonly LogObserver m_logObserver;
    readonly string m_zone;
    LogLevel m_level = LogLevel.Info;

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

    public string Zone
    {
      get { return m_zone; }
    }

    #region Assert
    public bool Assert(bool condition, string format, params object[] args)
    {
      if (condition) return true;
      var message = string.Format(format, args);
      // The message is formatted only when the condition is false, then passed to the string
      // overload, which adds the stack trace.
      Assert(false, message);
      return false;
    }

    public bool Assert(bool condition, string message)
    {
      if (condition) return true;
      var stackTrace = @"<no stack>";
      // The current stack, through the callers of the failed assert.
      try
      {
        stackTrace = Environment.StackTrace;
      }
      catch (Exception)
      {
      }

      // Line breaks are turned into spaces so the assert message and its stack stay on one log
      // line.
      stackTrace = stackTrace.Replace('\r', ' ');
      stackTrace = stackTrace.Replace('\n', ' ');

      Error(@"Assert failed: {0} (at {1})", message, stackTrace);

      return false;
    }
    #endregion

    #region Helper methods
    void RaiseLogEvent(LogLevel level, string message)
    {
      var sb = new StringBuilder();
      // Every message reaching the observer is prefixed with the zone. For example, zone "App" and
      // text "done" give "App: done".
      sb.Append(m_zone).Append(@": ").Append(message);
      m_logObserver.RaiseLogEvent(level, sb.ToString());
    }
    #endregion

    #region Trace

    // Is trace logging enabled?
    public bool IsTraceEnabled
    {
      get
      {
        // A message at a given level passes when Level is at or below it in LogLevel's ordering,
        // so a lower Level lets more messages through. The same pattern is repeated for Info,
        // Warning and Error.
        return Level <= LogLevel.Trace;
      }
    }

    public void Trace(string format, params object[] args)
    {
      if (!IsTraceEnabled)
      {
        return;
      }
      var message = string.Format(format, args);
      RaiseLogEvent(LogLevel.Trace, message);
    }

    public void Trace(string text)
    {
      if (!IsTraceEnabled)
      {
        return;
      }
      RaiseLogEvent(LogLevel.Trace, text);
    }
    #endregion

    #region Info

    // Is info logging enabled?
    public bool IsInfoEnabled
    {
      get
      {
        return Level <= LogLevel.Info;
      }
    }

    public void Info(string format, params object[] args)
    {
      if (!IsInfoEnabled)
      {
        return;
      }
      var message = string.Format(format, args);
      RaiseLogEvent(LogLevel.Info, message);
    }

    public void Info(string text)
    {
      if (!IsInfoEnabled)
      {
        return;
      }
      RaiseLogEvent(LogLevel.Info, text);
    }
    #endregion

    #region Warning

    // Is warnings level enabled?
    public bool IsWarningEnabled
    {
      get
      {
        return Level <= LogLevel.Warning;
      }
    }

    public void Warning(string format, params object[] args)
    {
      if (!IsWarningEnabled)
      {
        return;
      }
      var message = string.Format(format, args);
      RaiseLogEvent(LogLevel.Warning, message);
    }

    public void Warning(string text)
    {
      if (!IsWarningEnabled)
      {
        return;
      }
      RaiseLogEvent(LogLevel.Warning, text);
    }
    #endregion

    #region Error

    // Is error level enabled?
    public bool ErrorLevelEnabled
    {
      get
      {
        return Level <= LogLevel.Error;
      }
    }

    public void Error(string format, params object[] args)
    {
      if (!ErrorLevelEnabled)
      {
        return;
      }
      // A bad format string or argument list throws inside string.Format. It is caught and logged
      // through Exception with the format text, so the caller never sees it.
      try
      {
        var message = string.Format(format, args);
        RaiseLogEvent(LogLevel.Error, message);
      }
      catch (Exception ex)
      {
        Exception("DALRORO.Utility.Logging.Logger.Error(" + format + ")", ex);
      }
    }

    public void Error(string text)
    {
      if (!ErrorLevelEnabled)
      {
        return;
      }
      try
      {
        RaiseLogEvent(LogLevel.Error, text);
      }
      catch (Exception ex)
      {
        Exception("DALRORO.Utility.Logging.Logger.Error", ex);
      }
    }
    #endregion

    #region Exception
    public void Exception(string text, Exception ex)
    {
      if (!ErrorLevelEnabled)
      {
        return;
      }
      try
      {
        var sb = new StringBuilder();
        sb.Append(text).Append(@": ");
        // Each pass appends one exception and moves to its inner one. For an exception with two
        // inner ones, the text reads "text: [A] ..., InnerException= [B] ..., InnerException= [C]
        // ...", and the loop ends when InnerException is null.
        for (int i = 0; i < s_MaxInnerExceptionDump; i++)
        {
          AppendExceptionInfo(sb, ex);
          ex = ex.InnerException;
          if (ex == null)
            break;
          sb.Append(@", InnerException= ");
        }
        var s = sb.ToString();
        RaiseLogEvent(LogLevel.Error, s);
      }
      catch
      {
        // When the detailed text can't be built, for example when ex is null and ex.InnerException
        // throws, it falls back to a short message with the caller's text, then to a fixed one,
        // and then gives up quietly.
        try
        {
          var s = @"DALRORO.Utility.Logging.Logger.Exception failed: " + text;
          RaiseLogEvent(LogLevel.Error, s);
        }
        catch
        {
          try
          {
            RaiseLogEvent(LogLevel.Error, @"DALRORO.Utility.Logging.Logger.Exception failed");
          }
          catch
          {
            // Ignored, nothing we can do
          }
        }
      }
    }

    private void AppendExceptionInfo(StringBuilder sb, Exception ex)
    {
      try
      {
        // Each part, the type name, the trimmed message and the stack trace, is guarded on its
        // own, so a failing one doesn't stop the others. Only the message gets a placeholder.
        var type = ex.GetType().Name;
        sb.Append(@"[").Append(type).Append(@"] ");
      }
      catch
      {
        // Ignored, nothing we can do
      }

      try
      {
        var message = ex.Message.Trim();
        sb.Append(message);
      }
      catch
      {
        sb.Append(@"[unknown exception]");
      }

      try
      {
        var stack = ex.StackTrace;
        sb.Append(@" ").Append(stack);
      }
      catch
      {
        // Ignored, nothing we can do
      }
    }
    #endregion
  }
}
