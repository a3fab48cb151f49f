/*
 * Parses an incoming HTTP request header into method, path and decoded query parameters, on top of
 * the shared header parsing, and builds outgoing request headers. Read takes the raw text from a
 * network client and Parse takes it from a string; both go through the private constructor.
 * Generate fills GenerateImpl from the current platform, environment branding and user ID, so the
 * User-Agent tokens it writes are the ones the base class reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using SolvoVia.Common;
using System.Collections.Immutable;
using SolvoVia.UserData;

namespace SolvoVia.Web
{
	public class HttpRequestHeader : AbstractHttpHeader
	{
		public readonly HttpMethod method;
		public readonly string path;
		public readonly ImmutableDictionary<string, string> parameters;

		public static async Task<HttpRequestHeader> Read(INetworkClient client)
		{
			return new HttpRequestHeader(await ReadHeader(client).ConfigureAwait(false));
		}

		public string origin => headers.GetOrDefault("origin");

		/// <summary>
		/// Skips first-line parsing, so method, path and parameters stay null.
		/// </summary>
		[UsedImplicitly]
		private HttpRequestHeader()
			: base("")
		{ }

		private HttpRequestHeader(string headerToParse)
			: base(headerToParse)
		{
			// An empty body gives an empty first line; the request fields then stay null instead
			// of being parsed.
			if (!firstLine.IsNullOrEmpty())
			{
				method = new HttpMethod(firstLine.Substring("", " "));
				var uri = firstLine.Substring(" ", " ", takeLastStrTo: true);
				path = uri.Substring("", "?");
				// Each '&'-separated pair becomes a key before '=' and a URL-decoded value after
				// it, e.g. "a=1&b=x%20y" gives a → "1" and b → "x y".
				parameters = uri.Substring("?", "").Split('&').ToImmutableDictionary(p => p.Substring("", "="),
					p => WebUtility.UrlDecode(p.Substring("=", "")));
			}
		}

		public static HttpRequestHeader Parse(string header)
		{
			return new HttpRequestHeader(header);
		}

		public static string GenerateImpl(HttpMethod method, Uri uri, int bodyLength, Dictionary<string, string> extraHeaders, Platform.PlatformType platformType, PublisherBranding branding, UserId userId, string versionString)
		{
			var s = new StringBuilder();

			s.Append(method + " " + uri.PathAndQuery + " HTTP/1.0\r\n");
			s.Append("Host: " + uri.Host + "\r\n");
			s.Append("Content-Length: " + bodyLength + "\r\n");

			// Null entries are dropped by the Where below, so the platform token is left out when
			// Platform.type is None, and the branding token when branding is null.
			var additionalInformations = new List<string>
			{
				"SolvoVia-" + versionString,
				Platform.type != Platform.PlatformType.None ? $"PlatformType.{platformType}" : null,
			};
			if (branding != null)
			{
				additionalInformations.Add($"PublisherBranding.{branding}");
			}

			s.Append("User-Agent: " + string.Join(" ", additionalInformations.Where(p => p != null)) + "\r\n");
			if (userId != null)
			{
				// Written with its mixed-case name; the base class still finds it because parsing
				// lowercases every header name.
				s.Append($"{USER_ID_HEADER}: {userId}\r\n");
			}

			if (extraHeaders != null)
			{
				foreach (var item in extraHeaders)
				{
					s.Append(item.Key + ": " + item.Value + "\r\n");
				}
			}

			return s.ToString();
		}

		public static string Generate(HttpMethod method, Uri uri, int bodyLength, Dictionary<string, string> extraHeaders = null)
		{
			return GenerateImpl(method, uri, bodyLength, extraHeaders, Platform.type, JallatiaEnvironment.branding,
				JallatiaEnvironment.userId, Platform.versionString);
		}
	}
}
