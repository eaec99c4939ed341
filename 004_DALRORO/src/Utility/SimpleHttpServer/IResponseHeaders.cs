/*
 * Declares the headers a handler fills in for a response: named properties over the dictionary's
 * entries, plus a cookie list kept beside them.
 */
using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer
{
	/// <summary>
	/// Headers of a response, keyed by header name; cookies are sent as Set-Cookie lines.
	/// </summary>
	public interface IResponseHeaders : IDictionary<string, string>
	{
		string AcceptRanges { get; set; }

		string Age { get; set; }

		string Allow { get; set; }

		string CacheControl { get; set; }

		string ContentEncoding { get; set; }

		string ContentLanguage { get; set; }

		/// <summary>
		/// HttpSession.SendResponse overwrites this with the body's byte count, so any value set
		/// here is replaced before sending.
		/// </summary>
		string ContentLength { get; set; }

		string ContentLocation { get; set; }

		string ContentDisposition { get; set; }

		string ContentMD5 { get; set; }

		string ContentRange { get; set; }

		string ContentType { get; set; }

		string Date { get; set; }

		string ETag { get; set; }

		string Expires { get; set; }

		string LastModified { get; set; }

		string Location { get; set; }

		string Server { get; set; }

		IList<string> Cookies { get; }

		void SetCookie(string cookie);

		/// <summary>
		/// HttpSession passes the request's cookies to this overload before it calls the handler.
		/// </summary>
		void SetCookie(IList<string> cookies);
	}
}
