/*
 * Lazily creates one shared Logger for the DefaultLogger zone, built by the nested class's static
 * constructor on first use of Instance.
 */
namespace DALRORO.Utility.Logging
{
  internal class DefaultLogger
  {
    private DefaultLogger()
    {
    }

    private class Nested
    {
      static internal readonly Logger Instance;

      static Nested()
      {
        Instance = LogManager.Instance.CreateLogger("DefaultLogger");
      }
    }

    public static Logger Instance
    {
      get
      {
        return Nested.Instance;
      }
    }
  }
}
