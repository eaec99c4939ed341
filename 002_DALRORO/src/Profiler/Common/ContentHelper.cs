using System;

namespace DALRORO.Profiler.Common
{
    /// <summary>
    /// Provides helper methods working on common file and text resources.
    /// </summary>
    public class ContentHelper
    {
        /// <summary>
        /// Returns a string where all occurences of characters like: &lt;,&gt; etc. has been replaced
        /// by &amp;lt;, &amp;gt;
        /// </summary>
        /// <param name="xml">The xml string to escape.</param>
        /// <returns>A string where the characters &amp;,&lt;,&gt;,",' has been replaced by &amp;amp;,&amp;lt;,&amp;gt;,&amp;quot;,&amp;apos;</returns>
        public static string EscapeXml(string xml)
        {
            // A null argument throws NullReferenceException at the first Replace.
            var s = xml;

            // '&' must be replaced first. Otherwise the entities made by later steps would be
            // escaped again, turning "<" into "&amp;lt;".
            s = s.Replace("&", "&amp;");
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            s = s.Replace("\"", "&quot;");
            s = s.Replace("'", "&apos;");

            return s;
        }
    }
}
