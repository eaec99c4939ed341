/*
 * Replaces the five XML special characters with their entity references.
 */
using System;
using System.Resources;

namespace DALRORO.Profiler.Common
{
  public class ContentHelper
  {
    public static string EscapeXml(string xml)
    {
      string escaped = xml;
      
      // This runs first so that the ampersands in entities added by the later replacements are not
      // escaped again.
      escaped = escaped.Replace("&", "&amp;");
      escaped = escaped.Replace("<", "&lt;");
      escaped = escaped.Replace(">", "&gt;");
      escaped = escaped.Replace("\"", "&quot;");
      escaped = escaped.Replace("\'", "&apos;");

      return escaped;
    }

  }
}
