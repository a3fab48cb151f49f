// Stand-in for Xamarin.Android (Mono.Android): Android.Net. Uri parses as android.net.Uri does (hierarchical and
// opaque); the connectivity manager reports one connected Wi-Fi network.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public static readonly Uri Empty = new StringUri("");

        public abstract string Scheme { get; }
        public abstract string SchemeSpecificPart { get; }
        public abstract string Authority { get; }
        public abstract string Host { get; }
        public abstract int Port { get; }
        public abstract string Path { get; }
        public abstract string Query { get; }
        public abstract string Fragment { get; }
        public abstract string EncodedPath { get; }
        public abstract string EncodedQuery { get; }
        public abstract string UserInfo { get; }
        public abstract bool IsHierarchical { get; }
        public bool IsOpaque => !IsHierarchical;
        public bool IsRelative => Scheme == null;
        public bool IsAbsolute => !IsRelative;

        public IList<string> PathSegments => (Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        public string LastPathSegment => PathSegments.LastOrDefault();

        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new Java.Lang.NullPointerException("uriString"));

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null) throw new Java.Lang.NullPointerException("file");
            return Parse("file://" + Encode(file.AbsolutePath, "/"));
        }

        /// <summary>
        /// A null scheme or ssp is not rejected here, because Encode turns it into an empty part;
        /// Android throws NullPointerException.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            Parse(scheme + ":" + Encode(ssp, null) + (fragment == null ? "" : "#" + Encode(fragment, null)));

        /// <summary>
        /// Here the segment is percent-encoded and added to the end of the whole string, after any
        /// query or fragment. Android instead appends it through the builder to the path, as an
        /// already-encoded segment.
        /// </summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            string s = baseUri.ToString();
            return Parse(s.TrimEnd('/') + "/" + Encode(pathSegment, null));
        }

        /// <summary>
        /// Opaque URIs give an empty list here, and a null key matches nothing. Android throws
        /// UnsupportedOperationException and NullPointerException for these cases.
        /// </summary>
        public IList<string> GetQueryParameters(string key)
        {
            var result = new List<string>();
            string query = EncodedQuery;
            if (query == null) return result;
            foreach (var part in query.Split('&'))
            {
                int eq = part.IndexOf('=');
                string name = Decode(eq < 0 ? part : part.Substring(0, eq));
                if (name == key) result.Add(eq < 0 ? "" : Decode(part.Substring(eq + 1)));
            }
            return result;
        }

        public string GetQueryParameter(string key)
        {
            if (IsOpaque) throw new Java.Lang.UnsupportedOperationException("This isn't a hierarchical URI.");
            if (key == null) throw new Java.Lang.NullPointerException("key");
            return GetQueryParameters(key).FirstOrDefault();
        }

        /// <summary>
        /// Opaque URIs give an empty collection here, whereas Android throws
        /// UnsupportedOperationException.
        /// </summary>
        public ICollection<string> QueryParameterNames
        {
            get
            {
                string query = EncodedQuery;
                if (query == null) return new string[0];
                return query.Split('&').Select(p => Decode(p.Split('=')[0])).Distinct().ToList();
            }
        }

        public bool GetBooleanQueryParameter(string key, bool defaultValue)
        {
            string flag = GetQueryParameter(key);
            if (flag == null) return defaultValue;
            flag = flag.ToLowerInvariant();
            return flag != "false" && flag != "0";
        }

        public Builder BuildUpon() => new Builder().Scheme(Scheme).EncodedAuthority(Authority).EncodedPath(EncodedPath).EncodedQuery(EncodedQuery).EncodedFragment(Fragment);

        public static string Encode(string s) => Encode(s, null);

        public static string Encode(string s, string allow)
        {
            if (s == null) return null;
            var sb = new System.Text.StringBuilder();
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "_-!.~'()*".IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);

        /// <summary>
        /// A null argument gives a positive result here rather than Android's NullPointerException.
        /// </summary>
        public int CompareTo(Uri other) => string.CompareOrdinal(ToString(), other?.ToString());
        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        sealed class StringUri : Uri
        {
            readonly string uri;
            readonly string scheme, ssp, fragment, authority, path, query;

            public StringUri(string uri)
            {
                this.uri = uri;
                int colon = uri.IndexOf(':');
                int firstSpecial = uri.IndexOfAny(new[] { '/', '?', '#' });
                scheme = colon > 0 && (firstSpecial < 0 || colon < firstSpecial) ? uri.Substring(0, colon) : null;
                string rest = scheme == null ? uri : uri.Substring(colon + 1);
                int hash = rest.IndexOf('#');
                fragment = hash >= 0 ? rest.Substring(hash + 1) : null;
                ssp = hash >= 0 ? rest.Substring(0, hash) : rest;
                IsHierarchical = scheme == null || ssp.StartsWith("/");
                if (!IsHierarchical) return;
                string hier = ssp;
                int q = hier.IndexOf('?');
                query = q >= 0 ? hier.Substring(q + 1) : null;
                if (q >= 0) hier = hier.Substring(0, q);
                if (hier.StartsWith("//"))
                {
                    int slash = hier.IndexOf('/', 2);
                    authority = slash >= 0 ? hier.Substring(2, slash - 2) : hier.Substring(2);
                    path = slash >= 0 ? hier.Substring(slash) : "";
                }
                else path = hier;
            }

            public override bool IsHierarchical { get; }
            public override string Scheme => scheme;
            public override string SchemeSpecificPart => Decode(ssp);
            public override string Authority => Decode(authority);
            public override string Fragment => Decode(fragment);
            public override string Path => Decode(path);
            public override string EncodedPath => path;
            public override string Query => Decode(query);
            public override string EncodedQuery => query;

            public override string UserInfo
            {
                get
                {
                    if (authority == null) return null;
                    int at = authority.LastIndexOf('@');
                    return at < 0 ? null : Decode(authority.Substring(0, at));
                }
            }

            string HostPort => authority == null ? null : authority.Substring(authority.LastIndexOf('@') + 1);

            public override string Host
            {
                get
                {
                    string hp = HostPort;
                    if (hp == null) return null;
                    int colon = hp.LastIndexOf(':');
                    return Decode(colon >= 0 && !hp.EndsWith("]") ? hp.Substring(0, colon) : hp);
                }
            }

            public override int Port
            {
                get
                {
                    string hp = HostPort;
                    int colon = hp?.LastIndexOf(':') ?? -1;
                    return colon >= 0 && int.TryParse(hp.Substring(colon + 1), out var p) ? p : -1;
                }
            }

            public override string ToString() => uri;
        }

        public sealed class Builder : Java.Lang.Object
        {
            string scheme, authority, path, query, fragment;

            public Builder Scheme(string scheme) { this.scheme = scheme; return this; }
            public Builder Authority(string authority) { this.authority = Encode(authority, "@:"); return this; }
            public Builder EncodedAuthority(string authority) { this.authority = authority; return this; }
            public Builder Path(string path) { this.path = Encode(path, "/"); return this; }
            public Builder EncodedPath(string path) { this.path = path; return this; }
            public Builder AppendPath(string newSegment) { path = (path ?? "").TrimEnd('/') + "/" + Encode(newSegment, null); return this; }
            public Builder AppendEncodedPath(string newSegment) { path = (path ?? "").TrimEnd('/') + "/" + newSegment; return this; }
            public Builder Query(string query) { this.query = Encode(query, "=&"); return this; }
            public Builder EncodedQuery(string query) { this.query = query; return this; }
            public Builder AppendQueryParameter(string key, string value)
            {
                string pair = Encode(key, null) + "=" + Encode(value, null);
                query = string.IsNullOrEmpty(query) ? pair : query + "&" + pair;
                return this;
            }
            public Builder ClearQuery() { query = null; return this; }
            public Builder Fragment(string fragment) { this.fragment = Encode(fragment, null); return this; }
            public Builder EncodedFragment(string fragment) { this.fragment = fragment; return this; }

            public Uri Build()
            {
                var sb = new System.Text.StringBuilder();
                if (scheme != null) sb.Append(scheme).Append(':');
                if (authority != null) sb.Append("//").Append(authority);
                if (!string.IsNullOrEmpty(path)) sb.Append(authority != null && !path.StartsWith("/") ? "/" : "").Append(path);
                if (query != null) sb.Append('?').Append(query);
                if (fragment != null) sb.Append('#').Append(fragment);
                return Parse(sb.ToString());
            }

            public override string ToString() => Build().ToString();
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        public const string ExtraNoConnectivity = "noConnectivity";
        public const string ExtraNetworkInfo = "networkInfo";

        readonly NetworkInfo wifi = new NetworkInfo(ConnectivityType.Wifi, "WIFI", NetworkInfo.State.Connected);

        /// <summary>
        /// This is never null here, because the Wi-Fi info is created connected and its state
        /// cannot change.
        /// </summary>
        public virtual NetworkInfo ActiveNetworkInfo => wifi.IsConnected ? wifi : null;
        public virtual NetworkInfo[] GetAllNetworkInfo() => new[] { wifi };
        /// <summary>
        /// Every type other than Wifi gives null here, as for a device that has no such network.
        /// </summary>
        public virtual NetworkInfo GetNetworkInfo(ConnectivityType networkType) => networkType == ConnectivityType.Wifi ? wifi : null;
        public virtual bool IsActiveNetworkMetered => false;
    }

    public enum ConnectivityType
    {
        Mobile = 0, Wifi = 1, Wimax = 6, Ethernet = 9, Bluetooth = 7, Dummy = 8, Vpn = 17,
    }

    public class NetworkInfo : Java.Lang.Object, IParcelable
    {
        readonly State state;

        public NetworkInfo(ConnectivityType type, string typeName, State state)
        {
            Type = type;
            TypeName = typeName;
            this.state = state;
        }

        public ConnectivityType Type { get; }
        public string TypeName { get; }
        public string SubtypeName => "";
        public bool IsConnected => state == State.Connected;
        public bool IsConnectedOrConnecting => state == State.Connected || state == State.Connecting;
        /// <summary>
        /// These are fixed values here: every network is available and none is roaming, whatever
        /// its state.
        /// </summary>
        public bool IsAvailable => true;
        public bool IsRoaming => false;
        public State GetState() => state;
        /// <summary>
        /// Suspended, Disconnecting and Unknown all map to Disconnected here, and DetailedState has
        /// only four values, far fewer than Android's.
        /// </summary>
        public DetailedState GetDetailedState() => state == State.Connected ? DetailedState.Connected : state == State.Connecting ? DetailedState.Connecting : DetailedState.Disconnected;
        public override string ToString() => "[type: " + TypeName + ", state: " + state + "]";

        // Java enums are classes in Xamarin.Android.
        public sealed class State : Java.Lang.Object
        {
            public static readonly State Connecting = new State("CONNECTING");
            public static readonly State Connected = new State("CONNECTED");
            public static readonly State Suspended = new State("SUSPENDED");
            public static readonly State Disconnecting = new State("DISCONNECTING");
            public static readonly State Disconnected = new State("DISCONNECTED");
            public static readonly State Unknown = new State("UNKNOWN");
            readonly string name;
            State(string name) { this.name = name; }
            public string Name() => name;
            public override string ToString() => name;
        }

        public sealed class DetailedState : Java.Lang.Object
        {
            public static readonly DetailedState Idle = new DetailedState("IDLE");
            public static readonly DetailedState Connecting = new DetailedState("CONNECTING");
            public static readonly DetailedState Connected = new DetailedState("CONNECTED");
            public static readonly DetailedState Disconnected = new DetailedState("DISCONNECTED");
            readonly string name;
            DetailedState(string name) { this.name = name; }
            public override string ToString() => name;
        }
    }
}
