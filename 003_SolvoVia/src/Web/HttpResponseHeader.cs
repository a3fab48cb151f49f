/*
 * Parses the HTTP response headers a client receives and writes the responses a server sends. The
 * constructor takes the status code and reason phrase from the first line, and lastModified and
 * server read the parsed headers. Each public Write overload turns its body into a stream or none,
 * then ends in the private Write. That method emits the status line, content headers, CORS headers
 * and cookies, then a blank line and the body, and finally flushes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using SolvoVia.Common;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using JetBrains.Annotations;

namespace SolvoVia.Web
{
	public class HttpResponseHeader : AbstractHttpHeader
	{
		public const string JALLATIA_SERVER = "Jallatia";

		public readonly HttpStatusCode statusCode;
		public readonly string reasonPhrase;

		public string server => headers.GetOrDefault("server");

		public static async Task<HttpResponseHeader> Read(INetworkClient client)
		{
			return new HttpResponseHeader(await ReadHeader(client).ConfigureAwait(false));
		}

		public HttpResponseHeader(string body)
			: base(body)
		{
			// A status line such as "HTTP/1.0 404 Not Found" gives 404; text that is not a number
			// falls back to 505.
			statusCode = (HttpStatusCode) firstLine.Substring(" ", " ").ToInt(defaultValue: 505);
			reasonPhrase = firstLine.Substring(" ", "", true);
		}

		private static async Task Write(INetworkClient client, [CanBeNull] HttpRequestHeader request, HttpStatusCode httpCode, string contentType, string contentDisposition, [CanBeNull] Stream responseBody, System.Collections.Generic.IEnumerable<HttpResponseCookie> cookies)
		{
			// The reason phrase is the enum name, so 404 is written as "HTTP/1.0 404 NotFound".
			await client.WriteLine(string.Format("HTTP/1.0 {0} {1}", (int)httpCode, httpCode));
			if (!string.IsNullOrEmpty(contentType))
			{
				await client.WriteLine("Content-Type: " + contentType);
			}
			if (!string.IsNullOrEmpty(contentDisposition))
			{
				await client.WriteLine("Content-Disposition: " + contentDisposition);
			}

			await client.WriteLine($"Server: Jallatia-{Platform.versionString}");
			// The length is known only when there is no body (0) or the stream is seekable; for
			// any other stream the header is omitted, and the reader must rely on the connection
			// closing.
			if (responseBody == null || responseBody.CanSeek)
			{
				await client.WriteLine("Content-Length: " + (responseBody?.Length ?? 0));
			}

			if (request != null)
			{
				// Echoes the requester's Origin, which together with Allow-Credentials below lets
				// browsers accept credentialed cross-origin replies.
				await client.WriteLine($"Access-Control-Allow-Origin: {request.origin}");
			}

			var allowHeaders = GetAccessControlAllowHeaders(request);

			await client.WriteLine("Access-Control-Allow-Methods: GET, POST");
			await client.WriteLine("Access-Control-Allow-Headers: " + string.Join(",", allowHeaders));
			await client.WriteLine("Access-Control-Allow-Credentials: true");

			foreach (var cookie in cookies.ToEnumerableOrEmpty())
			{
				await client.WriteLine("Set-Cookie: " + cookie.ToHeaderString());
			}

			// The empty line ends the header block, so the body must follow it.
			await client.WriteLine("");
			if (responseBody != null)
			{
				await client.Write(responseBody);
			}

			await client.stream.FlushAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Content-Type is always allowed. App-Key, Client-Id and Branding are added only when the
		/// preflight's comma-separated list contains exactly those lowercase names, e.g.
		/// "app-key,branding" adds App-Key and Branding.
		/// </summary>
		private static List<string> GetAccessControlAllowHeaders(HttpRequestHeader request)
		{
			var result = new List<string> {"Content-Type"};
			if (request == null)
			{
				return result;
			}

			var onlyAllowedHeaders = request.GetHeader("access-control-request-headers");
			if (onlyAllowedHeaders.IsNullOrEmpty())
			{
				return result;
			}

			var h = onlyAllowedHeaders.Split(',').ToHashSet();
			if (h.Contains("app-key")) result.Add("App-Key");
			if (h.Contains("client-id")) result.Add("Client-Id");
			if (h.Contains("branding")) result.Add("Branding");

			return result;
		}

		public static Task Write(INetworkClient client, HttpRequestHeader request, HttpStatusCode httpCode, string contentType, [CanBeNull] Stream responseBody, System.Collections.Generic.IEnumerable<HttpResponseCookie> cookies = null)
		{
			return Write(client, request, httpCode, contentType, null, responseBody, cookies);
		}

		public static Task Write(INetworkClient client, HttpRequestHeader request, HttpStatusCode httpCode, [NotNull] RpcFileResponse fileResponse, System.Collections.Generic.IEnumerable<HttpResponseCookie> cookies = null)
		{
			// Serves the file inline, with its name in Content-Disposition.
			return Write(client, request, httpCode, fileResponse.contentType, "inline; filename=\"" + fileResponse.fileName + "\"", fileResponse.stream, cookies);
		}

		public static async Task Write(INetworkClient client, HttpRequestHeader request, HttpStatusCode httpCode, string responseBody, IEnumerable<HttpResponseCookie> cookies = null, string contentType = "application/json; charset=UTF-8")
		{
			// A null string sends no body and Content-Length 0; otherwise the UTF-8 bytes go into
			// a MemoryStream, which is seekable, so the length is written.
			var body = responseBody?.ToUtfBytes();
			await Write(client, request, httpCode, contentType, body != null ? new MemoryStream(body) : null, cookies);
		}

		public static async Task Write(INetworkClient client, HttpRequestHeader request, RawHttpResponse rawResponse, IEnumerable<HttpResponseCookie> cookies = null)
		{
			await Write(client, request, rawResponse.code, rawResponse.body, cookies, rawResponse.contentType);
		}

		public DateTime lastModified
		{
			get
			{
				var str = headers.GetOrDefault("last-modified");
				if (str == null)
				{
					// A missing header counts as modified now; a value not in RFC 1123 form makes
					// ParseExact throw.
					return SystemDate.now;
				}

				return DateTime.ParseExact(str, CultureInfo.InvariantCulture.DateTimeFormat.RFC1123Pattern,
					CultureInfo.InvariantCulture).ToUniversalTime();
			}
		}
	}
}
