using System;
using System.IO;
using DALRORO.Utility.Logging;

namespace DALRORO.Profiler
{
    internal static class RuntimeLogger
    {
        /// <summary>
        /// Writes to the file through OnLogEvent once InitRuntimeModule has subscribed it.
        /// </summary>
        public static Logger Log = LogManager.Instance.CreateLogger("ProfilerRuntime");

        private static string s_LogFilename = "profiler.log";

        private static object s_LogEventLock = new object();
        [ThreadStatic]
        private static bool s_InsideFolderError;

        /// <summary>
        /// Callback invoked for every log event. The log event is sent to RuntimeControl
        /// (if enabled) and written to the log-file.
        /// </summary>
        internal static void OnLogEvent(LogLevel level, string message)
        {
            // Send logging over the runtime control server; errors are ignored.
            try
            {
                // The message is pushed over the control session before the lock is taken; a
                // failure to push must never stop the write to the file.
                if (RuntimeConfig.Instance.RuntimeControlEnabled)
                {
                    Runtime.AppServer.PushMessage(level, message);
                }
            }
            catch
            {
            }

            // Write event to profiler.log - do this in sync with other output generated from the runtime module.
            lock (s_LogEventLock) {
                // Prefix every log-event-line with timestamp.
                DateTime now = DateTime.Now;
                string timestamp = now.ToString(); // 05/06/09 23:49:00

                string levelname;
                switch (level)
                {
                case LogLevel.Trace:
                    levelname = "[trce]";
                    break;
                case LogLevel.Info:
                    levelname = "[info]";
                    break;
                case LogLevel.Warning:
                    levelname = "[WARN]";
                    break;
                case LogLevel.Error:
                    levelname = "*ERROR";
                    break;
                default:
                    levelname = "[----]";
                    break;
                }

                string line = string.Format("{0} {1}: {2}", timestamp, levelname, message);

                string path = Runtime.ReportFolder;

                try
                {
                    // Errors are ignored here; the Exists check below decides whether the folder
                    // can be used.
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                if (!Directory.Exists(path))
                {
                    string info = "Cannot write to directory " + path;
                    try
                    {
                        info += ". Should have logged: " + line;
                    }
                    catch {
                    }
                    // This throw happens inside the log handler. RuntimeException itself logs,
                    // which calls back into this handler on the same thread; that nested call
                    // returns here instead of throwing again without end.
                    if (s_InsideFolderError)
                        return;
                    s_InsideFolderError = true;
                    try
                    {
                        throw new RuntimeException(info);
                    }
                    finally
                    {
                        s_InsideFolderError = false;
                    }
                }

                string logfile = Path.Combine(path, s_LogFilename);

                // The file is reopened and closed for every line, so each line is on disk before
                // the next log call.
                using (TextWriter writer = File.AppendText(logfile))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
