/*
 * Escapes the five XML special characters, replacing ampersand first so the entities added
 * afterwards aren't escaped a second time.
 */
using System;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	static class ContentHelper
	{
		public static string EscapeXml(string xml)
		{
			string escaped = xml;
			escaped = escaped.Replace("&", "&amp;");
			escaped = escaped.Replace("<", "&lt;");
			escaped = escaped.Replace(">", "&gt;");
			escaped = escaped.Replace("\"", "&quot;");
			escaped = escaped.Replace("'", "&apos;");

			return escaped;
		}
	}
}
