/*
 * Shared pieces of the simple HTTP server: header dictionaries, date formatting, thread-pool
 * queuing and the query parameter map. HttpHeaders stores header values by name in a
 * case-insensitive dictionary and keeps cookies in a separate list, since a cookie header can
 * occur many times. RequestHeaders and ResponseHeaders add typed properties over it. Getters
 * return an empty string for missing headers, so callers never see null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Threading;

namespace DALRORO.Utility.SimpleHttpServer
{
    /// <summary>
    /// Used for the default Last-Modified value of ResponseHeaders.
    /// </summary>
    internal static class DateFormatter
    {
		/// <summary>
		/// RFC1123 date format.
		/// </summary>
        public static string FormatRFC1123Date(DateTime t)
        {
			// NOTE: HttpHeaders RFC1123 format requires invariant culture with English date/time, sigh...
			// "r" labels the time GMT without converting it.
			return t.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }
    }

    // ------------------------------------------------------------------------
    abstract class HttpHeaders : Dictionary<string,string>
    {
        /// <summary>
        /// Holds one entry per Cookie line of a request or per Set-Cookie line of a response. It is
        /// kept outside the dictionary, which would hold only one value per name.
        /// </summary>
        protected List<string> m_cookies = new List<string>();

        // Header names are matched in any letter case.
        protected HttpHeaders() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Missing names and stored nulls both read as "". This lets callers such as
        /// ConnectionClose and ParseMessageBody use string members on the result without null
        /// checks.
        /// </summary>
        protected string GetHeaderValue(string name)
        {
            if (!ContainsKey(name))
                return string.Empty;

            string value = this[name];

            return value == null ? string.Empty : value;
        }


        /// <summary>
        /// Null is stored as "", and HttpSession.FormatResponseHeaders skips empty values. Setting
        /// a response header to null or "" therefore keeps it out of the sent response, while the
        /// key remains in the dictionary.
        /// </summary>
        protected void SetHeaderValue(string name, string value)
        {
            this[name] = value == null ? string.Empty : value;
        }


        public IList<string> Cookies
        {
            // Each read wraps the live list in a new read-only view. Callers cannot add through
            // it, but later SetCookie or AddHttpHeaderLine calls show up in a view already handed
            // out.
            get { return new ReadOnlyCollection<string>(m_cookies); }
        }
    }

    // ------------------------------------------------------------------------
    class ResponseHeaders : HttpHeaders, IResponseHeaders
    {
        /// <summary>
        /// Every response starts with Server, a UTF-8 plain-text Content-Type and Last-Modified set
        /// to the creation time, and handlers can overwrite these through the properties. Date is
        /// not set here, so it is sent only if a handler fills it.
        /// </summary>
        public ResponseHeaders()
        {
            Server = "DALRORO SimpleHttpServer/1.0";
            ContentType = "text/plain; charset=\"utf-8\"";
            LastModified = DateFormatter.FormatRFC1123Date(DateTime.Now);
        }

        /// <summary>
        /// Each property maps to one fixed header name. Because lookup ignores case, a value stored
        /// through the indexer under "accept-ranges" is the same entry.
        /// </summary>
        public string AcceptRanges
        {
            get { return GetHeaderValue("Accept-Ranges"); }
            set { SetHeaderValue("Accept-Ranges", value); }
        }

        public string Age
        {
            get { return GetHeaderValue("Age"); }
            set { SetHeaderValue("Age", value); }
        }

        public string Allow
        {
            get { return GetHeaderValue("Allow"); }
            set { SetHeaderValue("Allow", value); }
        }

        public string CacheControl
        {
            get { return GetHeaderValue("Cache-Control"); }
            set { SetHeaderValue("Cache-Control", value); }
        }

        public string ContentEncoding
        {
            get { return GetHeaderValue("Content-Encoding"); }
            set { SetHeaderValue("Content-Encoding", value); }
        }

        public string ContentLanguage
        {
            get { return GetHeaderValue("Content-Language"); }
            set { SetHeaderValue("Content-Language", value); }
        }

        public string ContentLength
        {
            get { return GetHeaderValue("Content-Length"); }
            set { SetHeaderValue("Content-Length", value); }
        }

        public string ContentLocation
        {
            get { return GetHeaderValue("Content-Location"); }
            set { SetHeaderValue("Content-Location", value); }
        }

        public string ContentDisposition
        {
            get { return GetHeaderValue("Content-Disposition"); }
            set { SetHeaderValue("Content-Disposition", value); }
        }

        public string ContentMD5
        {
            get { return GetHeaderValue("Content-MD5"); }
            set { SetHeaderValue("Content-MD5", value); }
        }

        public string ContentRange
        {
            get { return GetHeaderValue("Content-Range"); }
            set { SetHeaderValue("Content-Range", value); }
        }

        public string ContentType
        {
            get { return GetHeaderValue("Content-Type"); }
            set { SetHeaderValue("Content-Type", value); }
        }

        public string Date
        {
            get { return GetHeaderValue("Date"); }
            set { SetHeaderValue("Date", value); }
        }

        public string ETag
        {
            get { return GetHeaderValue("ETag"); }
            set { SetHeaderValue("ETag", value); }
        }

        public string Expires
        {
            get { return GetHeaderValue("Expires"); }
            set { SetHeaderValue("Expires", value); }
        }

        public string LastModified
        {
            get { return GetHeaderValue("Last-Modified"); }
            set { SetHeaderValue("Last-Modified", value); }
        }

        public string Location
        {
            get { return GetHeaderValue("Location"); }
            set { SetHeaderValue("Location", value); }
        }

        public string Server
        {
            get { return GetHeaderValue("Server"); }
            set { SetHeaderValue("Server", value); }
        }


        #region IResponseHeaders Members

        public void SetCookie(string cookie)
        {
			m_cookies.Add(cookie);
        }

        /// <summary>
        /// Appends all given cookies in order. HttpSession uses it to copy the request's Cookie
        /// values into the response headers it hands to the handler.
        /// </summary>
        public void SetCookie(IList<string> cookies)
        {
            m_cookies.AddRange(cookies);
        }

        #endregion
    }


    // ------------------------------------------------------------------------
    class ThreadPoolHelper
    {
        /// <summary>
        /// Pause between queuing attempts.
        /// </summary>
        private const int s_StartThreadRetryWait = 500; // [ms]


        /// <summary>
        /// Blocks the calling thread, retrying every 500 ms with no limit, until ThreadPool accepts
        /// the work item. The callback then runs on a pool thread.
        /// </summary>
        public static void StartThread(WaitCallback callback, object state)
        {
            while (!ThreadPool.QueueUserWorkItem(callback, state))
            {
                // Error: too many requests already queued in ThreadPool
                Thread.Sleep(s_StartThreadRetryWait);
            }
        }
    }

    // ----------------------------------------------------------------
    public class UrlParams : Dictionary<string, string>
    {
    }
}
