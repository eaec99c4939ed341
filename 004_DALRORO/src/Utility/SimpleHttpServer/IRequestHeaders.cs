using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer
{
	/// <summary>
	/// Headers of a received request, keyed by header name; Cookie lines are gathered in Cookies.
	/// </summary>
	public interface IRequestHeaders : IDictionary<string, string>
	{
		string Accept { get; set; }

		string AcceptCharset { get; set; }

		string AcceptEncoding { get; set; }

		string AcceptLanguage { get; set; }

		string AcceptRanges { get; set; }

		string Authorization { get; set; }

		string CacheControl { get; set; }

		string Connection { get; set; }

		string ContentLength { get; set; }

		string Date { get; set; }

		string Host { get; set; }

		string IfModifiedSince { get; set; }

		string IfNoneMatch { get; set; }

		string UserAgent { get; set; }

		IList<string> Cookies { get; }
	}
}
