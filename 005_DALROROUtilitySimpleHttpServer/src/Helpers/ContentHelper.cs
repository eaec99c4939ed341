/*
 * Escapes the five XML special characters. '&' is replaced first so that entities made by later
 * steps are not escaped again: "<" becomes "&lt;", not "&amp;lt;".
 */
using System;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    internal static class ContentHelper
    {
        public static string EscapeXml(string xml)
        {
            string ret = xml;
            ret = ret.Replace("&", "&amp;");
            ret = ret.Replace("<", "&lt;");
            ret = ret.Replace(">", "&gt;");
            ret = ret.Replace("\"", "&quot;");
            ret = ret.Replace("'", "&apos;");
            return ret;
        }
    }
}
