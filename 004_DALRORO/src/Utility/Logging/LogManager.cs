/*
 * Holds the one process-wide LogObserver. The nested class's static constructor builds it the
 * first time Instance is read, and the private constructor blocks any other instance.
 */
namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Singleton log observer.
    /// </summary>
    public class LogManager : LogObserver
    {
        public static LogManager Instance
        {
            get { return Nested.Instance; }
        }

        private LogManager()
        {
        }

        private class Nested
        {
            internal static readonly LogManager Instance;

            static Nested()
            {
                Instance = new LogManager();
            }
        }
    }
}
