namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Process-wide log observer; loggers pass it as their LogObserver to share one sink.
    /// </summary>
    internal class LogManager : LogObserver
    {
        /// <summary>
        /// Use the default instance
        /// </summary>
        public static LogManager Instance
        {
            get
            {
                return Nested.Instance;
            }
        }

        /// <summary>
        /// Singleton constructor
        /// </summary>
        private LogManager()
        {
        }

        /// <summary>
        /// Nested class that provides the singleton design pattern
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            /// <summary>
            /// Created lazily on first use of Instance, which the explicit static constructor above
            /// allows.
            /// </summary>
            internal static readonly LogManager Instance = new LogManager();
        }
    }
}
