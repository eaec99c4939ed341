/*
 * Holds the single LogManager, a LogObserver owning all loggers, which the nested static
 * constructor builds on first access.
 */
namespace DALRORO.Utility.Logging
{
  internal class LogManager : LogObserver
  {
    private LogManager()
    {
    }

    private class Nested
    {
      static internal readonly LogManager Instance;

      static Nested()
      {
        Instance = new LogManager();
      }
    }

    public static LogManager Instance
    {
      get
      {
        return Nested.Instance;
      }
    }
  }
}
