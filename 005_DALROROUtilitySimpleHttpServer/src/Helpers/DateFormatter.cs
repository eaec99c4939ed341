using System;
using System.Globalization;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    internal static class DateFormatter
    {
        /// <summary>
        /// ToUniversalTime treats an Unspecified-kind time as local.
        /// </summary>
        public static string FormatRFC1123Date(DateTime t)
        {
            // "r" labels the time GMT without converting it.
            return t.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }
    }
}
