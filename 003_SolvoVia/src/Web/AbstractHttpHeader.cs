/*
 * Parses a raw HTTP header block into its trimmed lines and a name-to-value map, and derives
 * client details from those values. ReadHeader collects the text from a network client, the
 * constructor splits it, and the properties read the resulting map on each access. The User-Agent
 * carries the client version, platform type and branding as space-separated tokens, which is how
 * the request generator writes them. The branding header or the user ID header is read when it is
 * present.
 */
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using System.Collections.Immutable;
using JetBrains.Annotations;

namespace SolvoVia.Web
{
	public abstract class AbstractHttpHeader
	{
		protected const string USER_ID_HEADER = "Jallatia-User-ID";

		/// <summary>
		/// Every header line after trimming, in order. Index 0 is the request or status line, and
		/// Split always yields at least one entry, so an empty body still gives one empty line.
		/// </summary>
		protected readonly ImmutableList<string> allLines;
		/// <summary>
		/// Keyed by lowercased header name, so lookups must pass lowercase names; that is why
		/// userId lowers USER_ID_HEADER.
		/// </summary>
		protected readonly ImmutableDictionary<string, string> headers;

		public long contentLength => headers.GetOrDefault("content-length").ToLong();
		public string userAgent => headers.GetOrDefault("user-agent", "");

		public string GetHeader(string httpHeaderName)
		{
			return headers.GetOrDefault(httpHeaderName);
		}

		public System.Collections.Generic.Dictionary<string, HttpRequestCookie> cookies
		{
			get { return HttpRequestCookie.Parse(headers.GetOrDefault("cookie")); }
		}

		public SolvoVia.Common.Platform.PlatformType platformType
		{
			get
			{
				SolvoVia.Common.Platform.PlatformType platformType;
				// Reads the token after "PlatformType." in the User-Agent; any text the enum
				// cannot parse gives None.
				var typeStr = userAgent.Substring("PlatformType.", " ");
				if (!System.Enum.TryParse(typeStr, out platformType))
				{
					return SolvoVia.Common.Platform.PlatformType.None;
				}
				return platformType;
			}
		}

		[CanBeNull]
		public SolvoVia.Configuration.PublisherBranding publisherBranding
		{
			get
			{
				var branding = publisherBrandingString;
				if (string.IsNullOrWhiteSpace(branding))
				{
					return null;
				}
				return SolvoVia.Configuration.PublisherBranding.Get(branding);
			}
		}

		[CanBeNull]
		public SolvoVia.Synchronization.UserId userId
		{
			get
			{
				var id = headers.GetOrDefault(USER_ID_HEADER.ToLower());
				if (id == null)
				{
					return null;
				}
				return new SolvoVia.Synchronization.UserId(id);
			}
		}

		[CanBeNull]
		public string publisherBrandingString
		{
			get
			{
				var branding = headers.GetOrDefault("branding");
				// An explicit branding header wins; otherwise the value comes from the
				// "PublisherBranding." token in the User-Agent.
				return branding.IsNullOrEmpty() ? userAgent.Substring("PublisherBranding.", " ") : branding;
			}
		}

		public string firstLine => allLines[0];

		public string versionString => userAgent.Substring("SolvoVia-", "");

		public System.Version version
		{
			get
			{
				var match = System.Text.RegularExpressions.Regex.Match(versionString, @"(\d*)\.(\d*)\.(\d*)\..*");

				if (match.Groups.Count != 4)
				{
					return null;
				}

				string majorStr = match.Groups[1].Value,
					minorStr = match.Groups[2].Value,
					revisionStr = match.Groups[3].Value;

				if (string.IsNullOrEmpty(majorStr) || string.IsNullOrEmpty(minorStr) || string.IsNullOrEmpty(revisionStr))
				{
					return null;
				}

				return new System.Version(int.Parse(majorStr), int.Parse(minorStr), int.Parse(revisionStr));
			}
		}

		public bool isCompatibleClient => true;

		protected AbstractHttpHeader(string body)
		{
			allLines = body.TrimEnd().Split('\n').Select(s => s.Trim()).ToImmutableList();

			var h = new System.Collections.Generic.Dictionary<string, string>();
			// Skip(1) leaves out the request or status line, which is not a name: value header.
			foreach (var header in allLines.Skip(1))
			{
				var name = header.Substring("", ":").Trim().ToLower();
				var content = header.Substring(":", "").Trim();

				// A repeated header is only logged; the later value overwrites the earlier one.
				if (h.ContainsKey(name))
				{
					Logger.Warn("Http reguest contains header '{0}' two times with values '{1}' and '{2}'", name,
						h[name], content);
				}
				h[name] = content;
			}

			headers = h.ToImmutableDictionary();
		}

		protected static async Task<string> ReadHeader(INetworkClient client)
		{
			var header = new System.Text.StringBuilder();
			string line;
			// Stops at an empty or null line, so the blank line ending the header is appended too;
			// the constructor's TrimEnd removes it again.
			do
			{
				line = await client.ReadLine();
				header.AppendLine(line);
			} while (!string.IsNullOrEmpty(line));

			return header.ToString();
		}
	}
}
