/*
 * Reads one HTTP request from a stream, byte by byte for the request line and the headers. The
 * request target is split at the first '?' into path and query, and the parameters are decoded.
 * Header lines are then added until an empty line, and exactly Content-Length body bytes are read.
 * Bad parameters and bad lengths throw RequestParserException carrying the status to answer with,
 * while a stream that ends inside a line throws IOException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	/// <summary>
	/// Exception thrown when a request is malformed in some way. 
	/// Includes HTTP status code so that client dont mix exceptions.
	/// </summary>
	class RequestParserException : Exception
	{
		/// <summary>
		/// Status code the caller can send back for this failure.
		/// </summary>
		public readonly HttpStatusCode Status;

		public RequestParserException(HttpStatusCode status,
			string message)
			: base(message)
		{
			Status = status;
		}
	}

	class RequestParser
	{
		public static HttpRequest Parse(Stream stream)
		{
			HttpRequest req = new HttpRequest();

			ParseRequestLine(stream, req);

			// Parse header
			for (; ; )
			{
				string line = ReadLine(stream);

				// Stop if the line is empty
				if (line.Length == 0)
					break;

				req.HeadersImpl.AddHttpHeaderLine(line);
			}

			ParseMessageBody(stream, req);

			return req;
		}

		/// <summary>
		/// Collects bytes up to LF, drops every CR and decodes the rest as UTF-8, so "Host: a\r\n"
		/// yields "Host: a". The LF is consumed, which leaves the stream at the start of the next
		/// line.
		/// </summary>
		private static string ReadLine(Stream stream)
		{
			var chars = new List<byte>(100);

			// Eat data until one CRLF
			for (; ; )
			{
				int c = stream.ReadByte();

				// End of stream, fail
				if (c == -1)
					throw new IOException("Connection closed");

				// LF is line terminator
				if (c == 10)
					break;

				// Skip CR
				if (c == 13)
					continue;

				chars.Add(Convert.ToByte(c));
			}

			var ar = new byte[chars.Count];
			chars.CopyTo(ar, 0);
			string line =
				System.Text.Encoding.UTF8.GetString(ar,
					0, ar.Length);

			return line;
		}

		private static void ParseRequestLine(Stream stream, HttpRequest req)
		{
			string line = ReadLine(stream);

			// Group 1 captures the method and group 2 the request target, such as "/snap?x=1".
			Regex regex = new Regex(
				@"(GET|POST)\s+(\S+)\s+HTTP/1\.1");

			Match match = regex.Match(line);

			if (match.Groups.Count != 3)
			{
				throw new RequestParserException(HttpStatusCode.MethodNotAllowed,
					"Unsupported method " + line);
			}

			string method = match.Groups[1].Value;
			string entire = match.Groups[2].Value;

			int qpos = entire.IndexOf('?');
			if (qpos < 0)
			{
				req.Url = entire;
				req.Query = "";
				return;
			}

			req.Url = entire.Substring(0, qpos);
			req.Query = entire.Substring(qpos + 1);

			// Parse parameters

			// Empty pieces, as after a trailing '?' or '&', carry no parameter.
			string[] keyvals = req.Query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
			// Each piece must be key=value, so "a=1&b=x%20y" gives a="1" and b="x y". Only values
			// are unescaped, never keys.
			foreach (string keyval in keyvals)
			{
				int ind = keyval.IndexOf('=');
				if (ind < 0)
					throw new RequestParserException(HttpStatusCode.BadRequest,
						"Missing value for parameter " + keyval);

				string key = keyval.Substring(0, ind);
				string val = Uri.UnescapeDataString(
					keyval.Substring(ind + 1));

				if (req.Params.ContainsKey(key))
					throw new RequestParserException(HttpStatusCode.BadRequest,
						"Duplicate parameter " + key);

				req.Params[key] = val;
			}
		}

		private static bool ParseHeader(Stream stream, HttpRequest req)
		{
			string line = ReadLine(stream);

			if (line.Length == 0)
				return false;

			req.HeadersImpl.AddHttpHeaderLine(line);

			return true;
		}

		/// <summary>
		/// With no Content-Length the body stays empty. Otherwise the body is read in chunks of at
		/// most 8192 bytes until the count is met, so a length of 20000 takes at least three reads.
		/// Any failure becomes BadRequest, including a negative, unparsable or overflowing value
		/// and a stream that ends early.
		/// </summary>
		private static void ParseMessageBody(Stream stream, HttpRequest req)
		{
			string content_len =
				req.Headers.ContentLength;

			if (content_len.Length == 0)
				return;

			try
			{
				int left = int.Parse(content_len);
				if (left < 0)
					throw new FormatException("Negative length");

				var body = new MemoryStream();
				var chunk = new byte[Math.Min(left, 8192)];

				while (left > 0)
				{
					int read = stream.Read(chunk, 0,
						Math.Min(left, chunk.Length));

					if (read <= 0)
						throw new IOException("Connection closed");

					body.Write(chunk, 0, read);
					left -= read;
				}

				req.MessageBody = body.ToArray();
			}
			catch (Exception x)
			{
				throw new RequestParserException(HttpStatusCode.BadRequest,
					"Invalid Content-Length=" + content_len + ": " + x.Message);
			}
		}
	}
}
