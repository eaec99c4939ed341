namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Provides access to a default logger.
    /// </summary>
    class DefaultLogger
    {
        /// <summary>
        /// The static constructor of the nested class runs once, when Instance is first read, so
        /// the logger is created lazily.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
                // The zone "DefaultLogger" is created at Info level.
                Instance = LogManager.Instance.CreateLogger("DefaultLogger");
            }
            internal static readonly Logger Instance;
        }

        private DefaultLogger()
        {
        }

        /// <summary>
        /// Gets access the a default implementation of the Logger interface.
        /// </summary>
        public static Logger Instance
        {
            get { return Nested.Instance; }
        }
    }
}
