/*
 * Holds response headers with defaults set at construction and one string property per common
 * header, each reading or writing the header by its wire name through the base class. Values are
 * plain strings, so callers format numbers and dates themselves, for example with DateFormatter
 * for date headers. Cookies go into a separate list that grows with each SetCookie call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DALRORO.Utility.SimpleHttpServer.Helpers;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
    internal class ResponseHeaders : HttpHeaders, IResponseHeaders
    {
        /// <summary>
        /// Every new instance starts with three headers set, and a response carries them unless a
        /// caller overwrites them.
        /// </summary>
        public ResponseHeaders()
        {
            Server = "DALRORO SimpleHttpServer";
            // The default is UTF-8 plain text; TwoWayServer replaces it with the type of the
            // pushed content.
            ContentType = "text/plain; charset=\"utf-8\"";
            // Set to the time this object is built, converted to universal time in RFC 1123 form,
            // not to when any content changed.
            LastModified = DateFormatter.FormatRFC1123Date(DateTime.Now);
        }

        #region IResponseHeaders Members

        public string AcceptRanges
        {
            get
            {
                return GetHeaderValue("Accept-Ranges");
            }
            set
            {
                SetHeaderValue("Accept-Ranges", value);
            }
        }

        /// <summary>
        /// Under HTTP, Age is a count of seconds, passed as decimal text such as "120".
        /// </summary>
        public string Age
        {
            get
            {
                return GetHeaderValue("Age");
            }
            set
            {
                SetHeaderValue("Age", value);
            }
        }

        public string Allow
        {
            get
            {
                return GetHeaderValue("Allow");
            }
            set
            {
                SetHeaderValue("Allow", value);
            }
        }

        public string CacheControl
        {
            get
            {
                return GetHeaderValue("Cache-Control");
            }
            set
            {
                SetHeaderValue("Cache-Control", value);
            }
        }

        public string ContentEncoding
        {
            get
            {
                return GetHeaderValue("Content-Encoding");
            }
            set
            {
                SetHeaderValue("Content-Encoding", value);
            }
        }

        public string ContentLanguage
        {
            get
            {
                return GetHeaderValue("Content-Language");
            }
            set
            {
                SetHeaderValue("Content-Language", value);
            }
        }

        /// <summary>
        /// Must be set as text, such as "1024" for a 1024-byte body; nothing here keeps it in step
        /// with the body actually sent.
        /// </summary>
        public string ContentLength
        {
            get
            {
                return GetHeaderValue("Content-Length");
            }
            set
            {
                SetHeaderValue("Content-Length", value);
            }
        }

        public string ContentLocation
        {
            get
            {
                return GetHeaderValue("Content-Location");
            }
            set
            {
                SetHeaderValue("Content-Location", value);
            }
        }

        public string ContentDisposition
        {
            get
            {
                return GetHeaderValue("Content-Disposition");
            }
            set
            {
                SetHeaderValue("Content-Disposition", value);
            }
        }

        public string ContentMD5
        {
            get
            {
                return GetHeaderValue("Content-MD5");
            }
            set
            {
                SetHeaderValue("Content-MD5", value);
            }
        }

        public string ContentRange
        {
            get
            {
                return GetHeaderValue("Content-Range");
            }
            set
            {
                SetHeaderValue("Content-Range", value);
            }
        }

        /// <summary>
        /// Includes any parameters, as the default's charset shows.
        /// </summary>
        public string ContentType
        {
            get
            {
                return GetHeaderValue("Content-Type");
            }
            set
            {
                SetHeaderValue("Content-Type", value);
            }
        }

        /// <summary>
        /// Date, Expires and Last-Modified take RFC 1123 text, which is the form FormatRFC1123Date
        /// produces.
        /// </summary>
        public string Date
        {
            get
            {
                return GetHeaderValue("Date");
            }
            set
            {
                SetHeaderValue("Date", value);
            }
        }

        /// <summary>
        /// The value is stored as given, and HTTP expects an ETag in quotes.
        /// </summary>
        public string ETag
        {
            get
            {
                return GetHeaderValue("ETag");
            }
            set
            {
                SetHeaderValue("ETag", value);
            }
        }

        public string Expires
        {
            get
            {
                return GetHeaderValue("Expires");
            }
            set
            {
                SetHeaderValue("Expires", value);
            }
        }

        public string LastModified
        {
            get
            {
                return GetHeaderValue("Last-Modified");
            }
            set
            {
                SetHeaderValue("Last-Modified", value);
            }
        }

        /// <summary>
        /// Location carries the target of a redirect or of a newly created resource.
        /// </summary>
        public string Location
        {
            get
            {
                return GetHeaderValue("Location");
            }
            set
            {
                SetHeaderValue("Location", value);
            }
        }

        public string Server
        {
            get
            {
                return GetHeaderValue("Server");
            }
            set
            {
                SetHeaderValue("Server", value);
            }
        }

        /// <summary>
        /// Appends one cookie and keeps the earlier ones, so calls accumulate rather than replace.
        /// </summary>
        public void SetCookie(string cookie)
        {
            m_cookies.Add(cookie);
        }

        /// <summary>
        /// Appends every string in the list in order, keeping any duplicates.
        /// </summary>
        public void SetCookie(IList<string> cookies)
        {
            m_cookies.AddRange(cookies);
        }

        #endregion
    }
}
