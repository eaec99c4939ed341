namespace DALRORO.Profiler
{
  using System;

  /// <summary>
  /// Exceptions in the <see cref="Runtime"/> are thrown as RuntimeException.
  /// </summary>
  public class RuntimeException : Exception
  {
    /// <summary>
    /// Creates an instance of a runtime exception.
    /// </summary>
    /// <param name="format">The string format for the exceptions message</param>
    /// <param name="args">Arguments to be inserted into the format string</param>
    public RuntimeException(String format, params Object[] args)
      : base("DALRORO Profiler error: " + String.Format(format, args))
    {
      RuntimeLogger.Log.Error(Message);
    }

    /// <summary>
    /// Creates an instance of a runtime exception.
    /// </summary>
    /// <param name="message">The exceptions message</param>
    public RuntimeException(String message)
      : base("DALRORO Profiler error: " + message)
    {
      RuntimeLogger.Log.Error(Message);
    }

    /// <summary>
    /// Creates an instance of a runtime exception.
    /// </summary>
    /// <param name="message">The exceptions message</param>
    /// <param name="ex">The inner exception</param>
    public RuntimeException(String message, Exception ex)
      : base("DALRORO Profiler error: " + message, ex)
    {
      RuntimeLogger.Log.Exception(Message, ex);
    }
  }
}
