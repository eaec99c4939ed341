namespace DALRORO.Utility.Logging {
    /// <summary>
    /// Provides access to LogCreator instances.
    /// </summary>
    class LogManager : LogObserver {
        /// <summary>
        /// This is the same lazy singleton as DefaultLogger. The private constructor leaves
        /// Instance as the only LogManager.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
                Instance = new LogManager();
            }
            internal static readonly LogManager Instance;
        }

        private LogManager() {
        }

        /// <summary>
        /// Gets access the the default implementation of ILogManager.
        /// </summary>
        public static LogManager Instance
        {
            get { return Nested.Instance; }
        }
    }
}
