/*
 * Escapes the five XML special characters in a string.
 */
namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    internal static class ContentHelper
    {
        public static string EscapeXml(string xml)
        {
            string result = xml;
			// Ampersands go first so the entities added below are not escaped again, e.g. "<" ends
			// as "&lt;", not "&amp;lt;".
			result = result.Replace("&", "&amp;");
			result = result.Replace("<", "&lt;");
			result = result.Replace(">", "&gt;");
			result = result.Replace("\"", "&quot;");
			result = result.Replace("'", "&apos;");
            return result;
        }
    }
}
