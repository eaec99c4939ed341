namespace DALRORO.Utility.Logging
{
  /// <summary>
  /// DefaultLogger provides a default <see cref="Logger"/> for misc. logging needs where you don't want to use multiple <see cref="Logger"/> objects.
  /// </summary>
  internal class DefaultLogger
  {
    /// <summary>
    /// The one and only <see cref="DefaultLogger"/> instance.
    /// </summary>
    public static Logger Instance { get { return Nested.Instance; } }

    /// <summary>
    /// Hides constructor for <see cref="DefaultLogger"/>.
    /// </summary>
    private DefaultLogger() { }

    /// <summary>
    /// Nested class used to initialize the <see cref="Logger"/> instance.
    /// This reduces overhead as it is only initialized when <see cref="DefaultLogger.Instance"/> is called upon.
    /// </summary>
    private class Nested
    {
      /// <summary>
      /// The one and only <see cref="Logger"/> instance.
      /// </summary>
      internal static readonly Logger Instance = LogManager.Instance.CreateLogger("DefaultLogger");
    }
  }
}
