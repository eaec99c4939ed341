using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DALRORO.Utility.SimpleHttpServer.Common {

    /// <summary>
    /// HTTP headers collection
    /// </summary>
    /// <remarks>
    /// This is dictionary with case-insensitive string keys
    /// </remarks>
    abstract class HttpHeaders : Dictionary<string, string> {
        /// <summary>
        /// Gets cookies list received
        /// </summary>
        public IList<string> Cookies {
            get {
                // The wrapper is read-only for callers but stays live, so later additions to
                // m_cookies show through.
                return new ReadOnlyCollection<string>(m_cookies);
            }
        }

        /// <summary>
        /// Gets header value using the specified name
        /// </summary>
        /// <param name="name">Header name</param>
        /// <returns></returns>
        /// <remarks>
        /// Works well even if header is absent
        /// </remarks>
        protected string GetHeaderValue(string name) {
            // A missing header or a null value yields an empty string, never null.
            if (!ContainsKey(name)) return String.Empty;
            var s = this[name];
            return s ?? String.Empty;
        }

        /// <summary>
        /// Adds header to collection with the specified name and value. It override previously
        /// existing header value.
        /// </summary>
        /// <param name="name">Header name</param>
        /// <param name="value">Header value</param>
        protected void SetHeaderValue(string name, string value) {
            // Null is stored as an empty string, which keeps GetHeaderValue's non-null result. An
            // existing value is overwritten.
            this[name] = value ?? String.Empty;
        }

        protected List<string> m_cookies = new List<string>();

        protected HttpHeaders() : base(StringComparer.OrdinalIgnoreCase) {
        }
    }
}
