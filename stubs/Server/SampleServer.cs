// The local replacement for the app's servers: the HTTP side, POST /<Interface>/<Method> with the
// named parameters in the project's JSON, answered with Content-Length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.Web;

namespace Server
{
    /// <summary>
    /// A refused call: its status goes back to the app, which shows it as a server error.
    /// </summary>
    public class Refusal : Exception
    {
        public readonly HttpStatusCode status;

        public Refusal(HttpStatusCode status, string message) : base(message)
        {
            this.status = status;
        }
    }

    /// <summary>
    /// Answers the app's seven services on the loopback port of the server address. Each service is
    /// an object whose public methods carry the names and parameters of the app's interface; a
    /// parameter named caller receives the user id the app sends in its header. Calls run one at a
    /// time.
    /// </summary>
    public sealed class SampleServer : IDisposable
    {
        private readonly TaskCompletionSource<bool> stop = new TaskCompletionSource<bool>();
        private readonly Dictionary<string, object> services;
        public readonly ServerData data;

        public readonly Task running;

        private SampleServer(ServerSettings settings)
        {
            var uri = new Uri(settings.serverUrl);
            if (!uri.IsLoopback)
                throw new ArgumentException("The server listens on loopback only, not on " + settings.serverUrl);
            data = new ServerData(settings.dataFolder);
            var content = new Content(settings.contentFolder);
            services = new Dictionary<string, object>
            {
                {"IAuthenticationService", new AuthService(data, settings.facebookTestAccount)},
                {"IJallatiaServer", new MainService(data, content)},
                {"IResourceServer", new ResourceService(content)},
                {"ISynchronizationService", new SyncService(data)},
                {"IClassroomStudentService", new ClassroomService(data)},
                {"IDictionaryService", new DictionaryService(data, content)},
                {"ITeacherSupportService", new TeacherSupportService(data)},
            };
            running = Platform.RunServer(uri.Port, Serve, stop.Task);
        }

        /// <summary>
        /// Starts listening before it returns. Needs the platform set up (JSON, sockets).
        /// </summary>
        public static SampleServer Start(ServerSettings settings) => new SampleServer(settings);

        private async Task Serve(INetworkClient client)
        {
            var request = await client.ReadHttpRequestHeader().ConfigureAwait(false);
            var body = request.contentLength > 0 ? await client.Read(request.contentLength).ConfigureAwait(false) : "";
            HttpStatusCode status;
            byte[] reply;
            try
            {
                reply = Call(request.path, request.userId, body);
                status = HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                var refusal = (e as TargetInvocationException)?.InnerException as Refusal ?? e as Refusal;
                status = refusal?.status ?? HttpStatusCode.InternalServerError;
                reply = Encoding.UTF8.GetBytes(refusal?.Message ?? "");
                lock (data)
                    data.Log($"{request.method} {request.path} from {request.userId}: {(int) status} {(refusal != null ? refusal.Message : e.ToString())}");
            }
            await SolvoVia.Web.HttpResponseHeader.Write(client, request, status, "application/json; charset=UTF-8", reply.Length == 0 ? null : new MemoryStream(reply)).ConfigureAwait(false);
        }

        /// <summary>
        /// Decodes each parameter from its JSON member by the method's parameter type and encodes
        /// the result the same way; byte arrays go back as the raw body, void as an empty one.
        /// </summary>
        private byte[] Call(string path, UserId caller, string body)
        {
            var parts = path.Trim('/').Split('/');
            var method = parts.Length == 2 && services.TryGetValue(parts[0], out var service)
                ? service.GetType().GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                : null;
            if (method == null)
                throw new Refusal(HttpStatusCode.NotFound, "No such operation: " + path);

            var arguments = body == "" ? new JObject() : JObject.Load(new JsonTextReader(new StringReader(body)) {DateParseHandling = DateParseHandling.None});
            var values = method.GetParameters().Select(p =>
                p.Name == "caller" ? caller
                : arguments[p.Name] != null ? Json.Deserialize(arguments[p.Name].ToString(Formatting.None), p.ParameterType)
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            object result;
            lock (data)
                result = method.Invoke(services[parts[0]], values);
            if (method.ReturnType == typeof(void))
                return new byte[0];
            return result as byte[] ?? Encoding.UTF8.GetBytes(Json.Serialize(result) ?? "null");
        }

        public void Dispose()
        {
            stop.TrySetResult(true);
        }
    }
}
