/*
 * Static helper that escapes text for XML markup.
 */
namespace DALRORO.Utility.SimpleHttpServer
{
	public static class ContentHelper
	{
		public static string EscapeXml(string xml)
		{
			string x = xml;

			// Must run first, or the ampersands in later entities would become &amp;lt; and
			// similar.
			x = x.Replace("&", "&amp;");
			x = x.Replace("<", "&lt;");
			x = x.Replace(">", "&gt;");
			x = x.Replace("\"", "&quot;");

			return x;
		}
	}
}
