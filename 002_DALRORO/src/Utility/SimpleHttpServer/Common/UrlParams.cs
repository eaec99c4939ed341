using System.Collections.Generic;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	/// <summary>
	/// Represents parameters on the http query line as key-value pairs.
	/// </summary>
	/// <remarks>
	/// E.g. this is the format of parameters in the URL query string or the parts of a form post.
	/// </remarks>
	internal class UrlParams : Dictionary<string, string>
	{
	}
}
