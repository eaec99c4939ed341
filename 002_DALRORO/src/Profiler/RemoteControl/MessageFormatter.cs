/*
 * Turns a log level and a text into one XML message element for the remote client, encoded as
 * UTF-8 bytes. The text is escaped before it is placed inside the element.
 */
using System.Text;
using DALRORO.Utility.Logging;
using DALRORO.Profiler.Common;

namespace DALRORO.Profiler.RemoteControl
{
    /// <summary>
    /// Message formatter for remote client messages.
    /// </summary>
    static class MessageFormatter
    {
        /// <summary>
        /// Formats the message.
        /// </summary>      
        /// <param name="level">The log level.</param>
        /// <param name="message">The message.</param>
        /// <returns>Returns the formatted bytes</returns>
        public static byte[] FormatMessage(LogLevel level, string message)
        {
            // A level outside the four handled cases leaves this empty, giving type=''.
            string levelAsString = string.Empty;
            switch (level)
            {
                case LogLevel.Trace:
                    levelAsString = "trace";
                    break;
                case LogLevel.Info:
                    levelAsString = "info";
                    break;
                case LogLevel.Warning:
                    levelAsString = "warning";
                    break;
                case LogLevel.Error:
                    levelAsString = "error";
                    break;
            }
            
            // Escaping keeps the text as element content, so "a<b" is sent as a&lt;b and not read
            // as a tag.
            var escapedMessage = ContentHelper.EscapeXml(message);
            string s = string.Format("<message type='{0}'>{1}</message>", levelAsString, escapedMessage);

            return Encoding.UTF8.GetBytes(s);
        }
    }
}
