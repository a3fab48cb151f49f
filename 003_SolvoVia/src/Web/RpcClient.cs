/*
 * Calls server methods over HTTP by reflection. Invoke looks up the named method on the server
 * type, maps the arguments to its parameter names, posts them as JSON to that method's URL and
 * converts the reply into the method's return type. Failures surface as RpcClientException, whose
 * UiMessage sorts them into obsolete server, server error or network problem.
 * RpcOnDeserializeAttribute marks hooks run on each deserialized result, and RpcFileResponse
 * carries a stream with a file name and content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Common.Reflection;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using JetBrains.Annotations;

namespace SolvoVia.Web
{
	public class RpcClientException : Exception
	{
		public enum UiMessage
		{
			OOPS,
			NETWORK,
			OBSOLETE_SERVER
		}

		public readonly UiMessage uiMessage;

		public RpcClientException(string message, [CanBeNull] Exception cause, UiMessage uiMessage_)
			: base(message, cause)
		{
			this.uiMessage = uiMessage_;
		}
	}

	public class RpcClient
	{
		/// <summary>
		/// Static, so on mobile platforms all RpcClient instances together run one Invoke at a
		/// time.
		/// </summary>
		private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
		private readonly Type serverType;
		private readonly string serverUrl;
		private readonly Dictionary<string, string> extraHeaders;

		public RpcClient(string serverUrl_, Type serverType_, Dictionary<string, string> httpHeaders_ = null, bool useTypeInServerUrl = true)
		{
			this.serverType = serverType_;
			this.serverUrl = serverUrl_.TrimEnd("/") + (useTypeInServerUrl ? "/" + serverType.Name + "/" : "/");
			this.extraHeaders = httpHeaders_;
		}

		public async Task<object> Invoke(string methodName, params object[] args)
		{
			if (Platform.isMobile)
			{
				await semaphoreSlim.WaitAsync();
			}

			try
			{
				var methods = serverType.GetFastType().GetAllMethods().Where(m => m.Name == methodName).ToList();
				// The name is asserted to match exactly one method, so overloads on the server
				// type cannot be told apart here.
				var method = methods.Assert(l => l.Count == 1).FirstOrDefault();

				var parameters = GetRequestParameters(args, method);
				Logger.Debug("Invoking remote {0}({1})", serverUrl + method.Name,
					string.Join(", ", parameters.Select(i => $"{i.Key}: {i.Value}")));

				// With no parameters the body is an empty string, not a JSON object.
				var socket =
					await
						Platform.SendHttpRequest(HttpMethod.Post, serverUrl + method.Name,
							parameters.Any() ? Json.Serialize(parameters) : "", extraHeaders).ConfigureAwait(false);

				try
				{
					var header = await socket.ReadHttpResponseHeader().ConfigureAwait(false);
					Logger.Debug("Got response {0}", header.firstLine);

					if (header.statusCode != System.Net.HttpStatusCode.OK)
					{
						var msg = $"{(int) header.statusCode} {header.reasonPhrase}";
						// 410 Gone maps to OBSOLETE_SERVER. Other errors from a server whose
						// Server header contains Jallatia map to OOPS, and anything else becomes
						// HttpRequestException, which the outer catch wraps as NETWORK.
						if (header.statusCode == System.Net.HttpStatusCode.Gone)
						{
							throw new RpcClientException(msg, null, RpcClientException.UiMessage.OBSOLETE_SERVER);
						}

						if (header.server.ToStringOrDefault("").Contains("Jallatia"))
						{
							throw new RpcClientException(msg, null, RpcClientException.UiMessage.OOPS);
						}
						throw new HttpRequestException(msg);
					}

					var returnType = method.ReturnType;

					// Task<T> is unwrapped to T; a plain Task carries no value, so null is
					// returned without reading the body.
					if (typeof (Task).GetTypeInfo().IsAssignableFrom(returnType.GetTypeInfo()))
					{
						if (returnType.GenericTypeArguments.Length == 1)
						{
							returnType = returnType.GenericTypeArguments[0];
						}
						else
						{
							return null;
						}
					}

					if (returnType == typeof (System.IO.Stream))
					{
						// Clearing socket keeps the inner finally from disposing it, so the caller
						// owns the open stream and must dispose it.
						var s = socket;
						socket = null;
						return s.stream;
					}

					if (returnType == typeof (RpcFileResponse))
					{
						var s = socket;
						socket = null;
						return new RpcFileResponse("", s.stream);
					}

					// Reads as many body bytes as Content-Length announced.
					var response = await socket.Read(header.contentLength).ConfigureAwait(false);

					var deserialized = Json.Deserialize(response, returnType.AsType());

					// Methods marked RpcOnDeserialize run on the result, and any Task they return
					// is awaited; they are skipped when the JSON yields null.
					var onDeserializeMethods = returnType.GetAllMethods().Where(m => m.GetCustomAttribute<RpcOnDeserializeAttribute>() != null);

					if (deserialized != null)
					{
						foreach (var onDeserializeMethod in onDeserializeMethods)
						{
							var task = onDeserializeMethod.Invoke(deserialized, null);
							if (typeof(Task).GetTypeInfo().IsAssignableFrom(onDeserializeMethod.ReturnType.GetTypeInfo()))
							{
								await ((Task) task).ConfigureAwait(false);
							}
						}
					}
					

					return deserialized;
				}
				finally
				{
					socket?.Dispose();
				}
			}
			catch (Exception e)
			{
				// Errors that are already classified pass through unchanged; everything else
				// becomes NETWORK.
				if (e is RpcClientException)
				{
					throw;
				}
				// mark exception with UiMessage.NETWORK
				throw new RpcClientException("Error querying " + serverUrl + methodName, e, RpcClientException.UiMessage.NETWORK);
			}
			finally
			{
				if (Platform.isMobile)
				{
					// Released in finally so a failing call cannot leave later mobile calls
					// waiting.
					semaphoreSlim.Release();
				}
			}
		}

		/// <summary>
		/// Maps each parameter name to the argument at its position, so args must cover every
		/// position; Stream arguments are read fully and sent as Base64 text.
		/// </summary>
		private static Dictionary<string, object> GetRequestParameters(object[] args, FastMethodInfo method)
		{
			var ps = method.GetParameters().ToArray();

			var parameters = new Dictionary<string, object>();
			foreach (var p in ps)
			{
				object value;
				if (p.ParameterType == typeof (System.IO.Stream))
				{
					value = Convert.ToBase64String((args[p.Position] as System.IO.Stream).ReadAllBytes());
				}
				else
				{
					value = args[p.Position];
				}

				parameters.Add(p.Name, value);
			}

			return parameters;
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class RpcIgnoreAttribute : Attribute
	{ }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Method | AttributeTargets.Interface)]
	public class RpcPathNameAttribute : Attribute
	{
		public readonly string path;

		public RpcPathNameAttribute(string path)
		{
			this.path = path;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class RpcOnDeserializeAttribute : Attribute
	{
		
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public class RpcTokenClientAttribute : Attribute
	{
		public readonly string clientId;
		public readonly string appKey;
		public readonly string branding;

		/// <summary>
		/// True only when both clientId and appKey are non-empty.
		/// </summary>
		public bool hasDefaultToken => !clientId.IsNullOrEmpty() && !appKey.IsNullOrEmpty();

		public RpcTokenClientAttribute()
		{
			
		}

		public RpcTokenClientAttribute(string clientId, string appKey, string branding = "")
		{
			this.clientId = clientId;
			this.appKey = appKey;
			this.branding = branding;
		}
	}

	public class RpcFileResponse
	{
		public readonly string fileName;
		public readonly System.IO.Stream stream;
		public readonly string contentType;

		[NotNull]
		public static RpcFileResponse FromString(string str)
		{
			// Wraps the UTF-8 bytes of str with an empty file name and the generic binary content
			// type.
			return new RpcFileResponse("", new System.IO.MemoryStream(str.ToUtfBytes()), "application/octet-stream");
		}

		public RpcFileResponse(string fileName, System.IO.Stream stream, string contentType = "application/octet-stream")
		{
			this.fileName = fileName;
			this.stream = stream;
			this.contentType = contentType;
		}
	}
}
