/*
 * Extends a request cookie with the attributes a server sends, and formats it as a Set-Cookie
 * value: name=value first, then each attribute that is set, in a fixed order.
 */
using System;
using System.Text;

namespace SolvoVia.Web
{
	public class HttpResponseCookie : HttpRequestCookie
	{
		public bool httpOnly = false;
		public bool secure = false;
		public DateTime? expires = null;
		public string path;
		public string domain;

		public HttpResponseCookie(string name)
			: base(name)
		{ }

		public string ToHeaderString()
		{
			var headerString = new StringBuilder();
			headerString.AppendFormat("{0}={1}", name, value);

			if (path != null)
			{
				headerString.AppendFormat("; path={0}", path);
			}

			if (domain != null)
			{
				headerString.AppendFormat("; domain={0}", domain);
			}

			if (expires != null)
			{
				// The "R" format appends GMT without converting the value, so expires should
				// already hold a UTC time.
				headerString.AppendFormat("; Expires={0}", expires.Value.ToString("R")); //Sat, 28 Dec 2013 06:12:02 GMT
			}

			if (httpOnly)
			{
				headerString.Append("; HttpOnly");
			}

			if (secure)
			{
				headerString.Append("; Secure");
			}

			return headerString.ToString();
		}
	}
}
