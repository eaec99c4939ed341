/*
 * Supplies one shared Logger for the "DefaultLogger" zone. The nested class's static constructor
 * creates it through LogManager the first time Instance is read.
 */
namespace DALRORO.Utility.Logging
{
    /// <summary>
    /// Logger of the "DefaultLogger" zone.
    /// </summary>
    public class DefaultLogger
    {
        public static Logger Instance
        {
            get { return Nested.Instance; }
        }

        private DefaultLogger()
        {
        }

        private class Nested
        {
            internal static readonly Logger Instance;

            static Nested()
            {
                Instance = LogManager.Instance.CreateLogger("DefaultLogger");
            }
        }
    }
}
