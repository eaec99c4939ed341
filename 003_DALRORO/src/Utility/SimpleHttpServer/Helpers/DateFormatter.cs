using System;
using System.Globalization;

namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
	static class DateFormatter
	{
		public static string FormatRFC1123Date(DateTime t)
		{
			string ret = t.ToString("r",
				CultureInfo.InvariantCulture);

			return ret;
		}
	}
}
