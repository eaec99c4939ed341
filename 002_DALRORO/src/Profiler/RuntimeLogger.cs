using DALRORO.Utility.Logging;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

using DALRORO.Profiler;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Internal Method Logger
    /// </summary>
    internal static class RuntimeLogger
    {
        /// <summary>
        /// All runtime log calls go through this logger. Its events are expected to reach
        /// OnLogEvent.
        /// </summary>
        public static Logger Log = LogManager.Instance.CreateLogger("App");

        private static string s_LogFolderName = "DALROROProfilerSilverlightLog";
        private static string s_LogFilename = "profiler.log";

        #region OnLogEvent private

        /// <summary>
        /// Writes a message to the isolated application storage and to the remote listener
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        internal static void OnLogEvent(LogLevel level, string message)
        {
            bool entered = false;
            try
            {
                lock (s_LogEventLock)
                {
                    // This guard drops log calls made while this thread runs a log event, because
                    // writing or posting can itself log and would otherwise recurse without end.
                    // The flag is per thread, so entries from other threads still get through.
                    if (m_InsideLogEvent)
                        return;

                    m_InsideLogEvent = true;
                    entered = true;
                }

                //Ensure log file is initiated only when log is requested
                InitRuntimeLogger();

                string timestamp = DateTime.Now.ToString();
                string levelName;
                switch (level)
                {
                    case LogLevel.Trace: levelName = "[trce]"; break;
                    case LogLevel.Info: levelName = "[info]"; break;
                    case LogLevel.Warning: levelName = "[WARN]"; break;
                    case LogLevel.Error: levelName = "*ERROR"; break;
                    default: levelName = "[----]"; break;
                }
                string entry = string.Format("{0} {1}: {2}", timestamp, levelName, message);

                try
                {
                    //Log to isolated application storage
                    string fileName = Path.Combine(s_LogFolderName, s_LogFilename);
                    using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!userStore.DirectoryExists(s_LogFolderName))
                        {
                            userStore.CreateDirectory(s_LogFolderName);
                        }
                        using (var isoStream = userStore.OpenFile(fileName, FileMode.Append, FileAccess.Write))
                        {
                            using (var isoWriter = new StreamWriter(isoStream))
                            {
                                isoWriter.WriteLine(entry);
                            }
                        }
                    }
                }
                catch (Exception logError)
                {
                    // A failed file write is reported to the user only for errors and above. Lower
                    // levels are lost without notice.
                    if (level >= LogLevel.Error)
                        HandleLogError(entry, logError);
                }

                try
                {
                    Runtime.RemoteControl.PostMessage(level, message);
                }
                catch
                {
                    //Silently ignore exception when trying to post, because we cannot guarantee the state of runtimemodule
                    //E.g.: Runtime.RemoteControl is not initialized and we call from the static constructor of runtimemodule => null
                }

                //This message is fatal so notify user no matter what
                if (level >= LogLevel.Error)
                {
                    try
                    {
                        // Error-level messages always show a dialog to the user, even when logging
                        // to the file and the remote listener worked.
                        MessageBox.Show(entry);
                    }
                    catch
                    {
                    }
                }

            }
            finally
            {
                // The flag is cleared only by the call that set it, so a call that returned early
                // cannot reopen the guard.
                if (entered)
                    m_InsideLogEvent = false;
            }
        }

        /// <summary>
        /// Handles any errors when trying to log a message.
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="ex">Exception</param>
        private static void HandleLogError(string message, Exception ex)
        {
            try
            {
                //Format error message
                string logError = "DALRORO Profiler runtime-module: logging failed";
                try
                {
                    // Each piece falls back to "(null)" or a default text, so that building the
                    // message can never throw.
                    string reportFolderName = Runtime.ReportFolder ?? "(null)";
                    string logFileName = s_LogFilename ?? "(null)";
                    string innerErr = ex != null && !string.IsNullOrEmpty(ex.Message) ? ex.Message : "unknown reason";
                    logError = string.Format("DALRORO Profiler runtime-module: cannot write to logfile '{0}' in directory '{1}' the message '{2}': {3}", logFileName, reportFolderName, message ?? "(null)", innerErr);
                }
                catch
                {
                    //noop
                }

                //Notify remote listener
                try
                {
                    Runtime.RemoteControl.PostMessage(LogLevel.Error, logError);
                }
                catch
                {
                    //noop
                }

                //Notify user
                MessageBox.Show(logError);
            }
            catch
            {
                //noop
            }
        }

        /// <summary>
        /// Ensures the old log file is removed
        /// </summary>
        public static void InitRuntimeLogger()
        {
            // This is double-checked so the old file is deleted only once. The flag is set before
            // deleting, so a failed delete is never retried.
            if (m_IsInitialized)
            {
                return;
            }

            lock (m_IsInitializedLock)
            {
                if (m_IsInitialized)
                {
                    return;
                }

                m_IsInitialized = true;
            }

            //Clear the file if it exists (but leave the folder)
            try
            {
                string fileName = Path.Combine(s_LogFolderName, s_LogFilename);
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (userStore.FileExists(fileName))
                    {
                        userStore.DeleteFile(fileName);
                    }
                }
            }
            catch
            {
                //noop
            }
        }

        /// <summary>
        /// Lock for checking and setting the log-event re-entry flag.
        /// </summary>
        private static object s_LogEventLock = new object();
        [ThreadStatic]
        private static bool m_InsideLogEvent;
        private static bool m_IsInitialized = false;
        private static object m_IsInitializedLock = new object();
        #endregion
    }
}
