/*
 * Base for header sets: a case-insensitive dictionary whose helpers turn missing or null values
 * into empty strings. Cookies go into a separate list, because the dictionary holds only one value
 * per name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	abstract class HttpHeaders : Dictionary<string, string>
	{
		protected string GetHeaderValue(string name)
		{
			if (!ContainsKey(name))
				return String.Empty;
			var value = this[name];
			return value ?? String.Empty;
		}

		protected void SetHeaderValue(string name, string value)
		{
			this[name] = value ?? String.Empty;
		}

		/// <summary>
		/// Returns a read-only view over the live list, so later additions show through.
		/// </summary>
		public System.Collections.Generic.IList<string> Cookies
		{
			get
			{
				return new ReadOnlyCollection<string>(m_cookies);
			}
		}
		protected List<string> m_cookies = new List<string>();

		// Header names are matched in any letter case.
		protected HttpHeaders() : base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
