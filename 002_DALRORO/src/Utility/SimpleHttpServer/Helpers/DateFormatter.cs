using System;
using System.Globalization;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    internal static class DateFormatter
    {
        #region RFC1123-format

        /// <summary>
        /// Format a DateTime into an RFC1123-formatted date
        /// See http://www.apps.ietf.org/rfc/rfc1123.html#sec-5.2.14 and http://www.w3.org/Protocols/rfc2616/rfc2616-sec3.html#sec3.3.1
        /// </summary>
        /// <param name="t">The time to format</param>
        /// <returns>The formatted time</returns>
        public static string FormatRFC1123Date(DateTime t)
        {
            // The "r" format does not convert to UTC; it prints the DateTime's own fields with a
            // "GMT" suffix, so the time is converted first.
            return t.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
