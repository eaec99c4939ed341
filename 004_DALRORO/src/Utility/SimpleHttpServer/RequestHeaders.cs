/*
 * Typed access to a request's headers, filled line by line by RequestParser through
 * AddHttpHeaderLine. Values are kept under their names in the case-insensitive dictionary, except
 * Cookie lines, which go to the cookie list. Each property reads its header by a fixed name and
 * returns "" when the header is absent.
 */
using System;
using System.Text.RegularExpressions;

namespace DALRORO.Utility.SimpleHttpServer
{
    class RequestHeaders : HttpHeaders, IRequestHeaders
    {
		#region IRequestHeaders Members

		public string Accept
        {
            get { return GetHeaderValue("Accept"); }
            set { SetHeaderValue("Accept", value); }
        }

        public string AcceptCharset
        {
            get { return GetHeaderValue("Accept-Charset"); }
            set { SetHeaderValue("Accept-Charset", value); }
        }

        public string AcceptEncoding
        {
            get { return GetHeaderValue("Accept-Encoding"); }
            set { SetHeaderValue("Accept-Encoding", value); }
        }

        public string AcceptLanguage
        {
            get { return GetHeaderValue("Accept-Language"); }
            set { SetHeaderValue("Accept-Language", value); }
        }

        public string AcceptRanges
        {
            get { return GetHeaderValue("Accept-Ranges"); }
            set { SetHeaderValue("Accept-Ranges", value); }
        }

        public string Authorization
        {
            get { return GetHeaderValue("Authorization"); }
            set { SetHeaderValue("Authorization", value); }
        }

        public string CacheControl
        {
            get { return GetHeaderValue("Cache-Control"); }
            set { SetHeaderValue("Cache-Control", value); }
        }

        public string Connection
        {
            get { return GetHeaderValue("Connection"); }
            set { SetHeaderValue("Connection", value); }
        }

        public string ContentLength
        {
            get { return GetHeaderValue("Content-Length"); }
            set { SetHeaderValue("Content-Length", value); }
        }

        public string Date
        {
            get { return GetHeaderValue("Date"); }
            set { SetHeaderValue("Date", value); }
        }

        public string Host
        {
            get { return GetHeaderValue("Host"); }
            set { SetHeaderValue("Host", value); }
        }

        public string IfModifiedSince
        {
            get { return GetHeaderValue("If-Modified-Since"); }
            set { SetHeaderValue("If-Modified-Since", value); }
        }

        public string IfNoneMatch
        {
            get { return GetHeaderValue("If-None-Match"); }
            set { SetHeaderValue("If-None-Match", value); }
        }
 
        public string UserAgent
        {
            get { return GetHeaderValue("User-Agent"); }
            set { SetHeaderValue("User-Agent", value); }
        }

        #endregion


        public void AddHttpHeaderLine(string line)
        {
            // Splits at the first colon only, so "Host: example:8080" gives name "Host" and value
            // "example:8080". A line without a colon is dropped.
            int ind = line.IndexOf(':');
            if (ind < 0)
                return;

            string name = line.Substring(0, ind).Trim();
            string value = line.Substring(ind + 1).Trim();

            // "Cookie" in any letter case goes to the cookie list, one entry per line holding its
            // whole value, not split at semicolons. Repeated Cookie lines all stay.
            if (name.ToLower() == "cookie")
            {
                m_cookies.Add(value);
                return;
	        }

            // A repeated header name replaces the earlier value, so only the last line of that
            // name is kept.
            SetHeaderValue(name, value);
        }


        /// <summary>
        /// Determines if the Connection header indicate close connection.
        /// </summary>
        public bool ConnectionClose
        {
            get
            {
                // Compares the whole value after lowercasing. "Close" matches, "keep-alive, close"
                // does not, and a missing header reads as "" and keeps the connection open.
                return Connection.ToLower() == "close";
            }
        }
    }
}
