/*
 * Implements the platform layer on .NET and wires up start-up. Initialize runs on a worker task.
 * It creates the data folder and installs the instance, then sets up resources, logging, JSON and
 * the RPC clients. It waits for the branding's configuration, opens the user database, and only
 * then sets the initialized flag. InitializeServer does the first half, without clients or user
 * data. The overrides supply threads, per-id task factories, raw HTTP over TCP or TLS, a loopback
 * server and an appending log writer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MobileBackend.Common;
using MobileBackend.Dictionary;
using MobileBackend.ServerApi;
using MobileBackend.UserData;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvoVia;
using SolvoVia.Authentication.Server;
using SolvoVia.ClassroomApi;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;
using SolvoVia.ServerApi;
using SolvoVia.Synchronization;
using SolvoVia.TeacherSupportApi;
using SolvoVia.TeacherSupportApi.TelegramNew;
using SolvoVia.UserData;
using SolvoVia.Web;

namespace JallatiaPlatform.Common
{
    /// <summary>
    /// The platform on .NET: threads, sockets, files under the data folder, and the start-up that
    /// creates the RPC clients and opens the user's data.
    /// </summary>
    public class PlatformImplementation : Platform
    {
        private const string USER_DATA_FILE = "UserData.sqlite";
        private const string LOG_FILE = "log.txt";

        /// <summary>
        /// Volatile, so a flag written by the start-up task is seen by other threads polling
        /// IsInitialized.
        /// </summary>
        private static volatile bool initialized;

        private readonly Func<PublisherBranding> getTarget;
        /// <summary>
        /// One TaskFactory per id, created on first request and returned again for the same id.
        /// </summary>
        private readonly ConcurrentDictionary<object, TaskFactory> threadPools = new ConcurrentDictionary<object, TaskFactory>();

        private PlatformImplementation(Func<PublisherBranding> getTarget)
        {
            this.getTarget = getTarget;
        }

        public static bool IsInitialized() => initialized;

        /// <summary>
        /// Sets up the platform, the JSON settings and every RPC client from the settings, then opens
        /// the user's profile for the branding that getTarget names, once the branding's configuration
        /// is downloaded (a failed download goes to onError and is retried). A failure goes to onError
        /// and leaves the platform uninitialized.
        /// </summary>
        public static Task Initialize(Func<PublisherBranding> getTarget, Action<Exception> onError)
        {
            return Initialize(getTarget, onError, PlatformSettings.Read());
        }

        public static async Task Initialize(Func<PublisherBranding> getTarget, Action<Exception> onError, PlatformSettings settings)
        {
            // Cleared first, so a repeated Initialize reports uninitialized until it completes
            // again.
            initialized = false;
            try
            {
                // The whole set-up runs off the calling thread; an exception inside it surfaces at
                // this await and reaches onError.
                await Task.Run(async () =>
                {
                    // The data folder is made before anything puts files under it.
                    Directory.CreateDirectory(settings.dataFolder);
                    instance = new PlatformImplementation(getTarget);
                    type = PlatformType.Android;
                    Platform.Initialize(new PlatformResourcesApi(settings.dataFolder), Environment.ProcessorCount);
                    Logger.Initialize(CreateLogWriter(Path.Combine(settings.dataFolder, LOG_FILE), false));
                    Json.SetBinderSettings(() => new JsonSerializerSettings {SerializationBinder = Json.JallatiaSerializationBinder.instance});
                    CreateClients(settings.serverUrl);
                    // The user profile is opened only after this await, so it never starts before
                    // the branding configuration is in place.
                    await MobileResourceDownload.Initial.DownloadPublisherConfig(getTarget(), onError).ConfigureAwait(false);
                    UserProfile.Initialize(getTarget(), Path.Combine(settings.dataFolder, USER_DATA_FILE));
                }).ConfigureAwait(false);
                // Reached only when every step succeeded; after an exception the flag stays false.
                initialized = true;
            }
            catch (Exception e)
            {
                // Exceptions are handed to onError and not rethrown, so the returned task
                // completes normally even on failure.
                onError(e);
            }
        }

        /// <summary>
        /// Sets up the platform alone, for a process that serves the app rather than runs it:
        /// threads, sockets, JSON, resources under resourcesFolder and a log, with no clients and no
        /// user data.
        /// </summary>
        public static void InitializeServer(string resourcesFolder, string logFile)
        {
            // There is no branding here: getTarget returns null, so GetAllBrandingsImpl gives an
            // array holding one null.
            instance = new PlatformImplementation(() => null);
            type = PlatformType.None;
            Platform.Initialize(new PlatformResourcesApi(resourcesFolder), Environment.ProcessorCount);
            // Unlike the app's log, server logs also go to the console.
            Logger.Initialize(CreateLogWriter(logFile, true));
            Json.SetBinderSettings(() => new JsonSerializerSettings {SerializationBinder = Json.JallatiaSerializationBinder.instance});
        }

        private static void CreateClients(string serverUrl)
        {
            // Most clients are per thread: each ThreadLocal builds a thread's own client on its
            // first use, so those instances are not shared across threads. The resource server
            // gets a factory instead.
            AuthenticationServiceClient._instance = new ThreadLocal<IAuthenticationService>(() => new AuthenticationServiceClient(serverUrl));
            IJallatiaServer._instance = new ThreadLocal<IJallatiaServer>(() => new JallatiaServerClient(serverUrl));
            IResourceServer.Initialize(() => new ResourceServerClient(serverUrl));
            ISynchronizationService._instance = new ThreadLocal<ISynchronizationService>(() => new SynchronizationServiceClient(serverUrl));
            IClassroomStudentService._instance = new ThreadLocal<IClassroomStudentService>(() => new ClassroomStudentServiceClient(serverUrl));
            IDictionaryService._instance = new ThreadLocal<IDictionaryService>(() => new DictionaryServiceClient(serverUrl));
            ITeacherSupportService._instance = new ThreadLocal<ITeacherSupportService>(() => new TeacherSupportServiceClient(serverUrl));
        }

        protected override void StartThreadImpl(string name, bool background, Action action)
        {
            // Background threads don't keep the process alive at exit; foreground threads do.
            new Thread(() => action()) {Name = name, IsBackground = background}.Start();
        }

        /// <summary>
        /// Sends the request with its Content-Length on a new connection and hands the connection
        /// back with the response unread.
        /// </summary>
        protected override async Task<INetworkClient> SendHttpRequestImpl(HttpMethod method, string url, string body, Dictionary<string, string> extraHeaders = null)
        {
            var uri = new Uri(url);
            var tcpClient = new TcpClient();
            // Every request opens a new connection, which matches the Connection: close header
            // below.
            await tcpClient.ConnectAsync(uri.Host, uri.Port).ConfigureAwait(false);
            Stream stream = tcpClient.GetStream();
            // For https the stream is wrapped in TLS, authenticated against the URL's host name.
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                var sslStream = new SslStream(stream);
                await sslStream.AuthenticateAsClientAsync(uri.Host).ConfigureAwait(false);
                stream = sslStream;
            }

            // The client wraps the final stream, plain or TLS, so the caller reads the response
            // through it.
            var client = new TcpNetworkClient(tcpClient, stream);
            // A null body is sent as empty, with Content-Length 0.
            var bodyBytes = Encoding.UTF8.GetBytes(body ?? "");
            var header = new StringBuilder();
            header.Append($"{method.Method} {uri.PathAndQuery} HTTP/1.1\r\n");
            header.Append($"Host: {uri.Authority}\r\n");
            header.Append("Content-Type: application/json; charset=UTF-8\r\n");
            // Content-Length counts UTF-8 bytes, not characters, so "é" adds 2.
            header.Append($"Content-Length: {bodyBytes.Length}\r\n");
            header.Append("Connection: close\r\n");
            // The user header is sent only once a user id is set.
            if (JallatiaEnvironment.userId != null)
                header.Append($"Jallatia-User-ID: {JallatiaEnvironment.userId}\r\n");
            foreach (var extraHeader in extraHeaders ?? new Dictionary<string, string>())
                header.Append($"{extraHeader.Key}: {extraHeader.Value}\r\n");
            // The blank line ends the headers, and the body follows it directly.
            header.Append("\r\n");
            var headerBytes = Encoding.UTF8.GetBytes(header.ToString());
            await stream.WriteAsync(headerBytes, 0, headerBytes.Length).ConfigureAwait(false);
            await stream.WriteAsync(bodyBytes, 0, bodyBytes.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
            // The caller owns the returned client and must dispose it to close the connection.
            return client;
        }

        protected override string GetStackTraceImpl() => Environment.StackTrace;

        /// <summary>
        /// The same id always yields the same factory, even when two threads ask at once.
        /// </summary>
        protected override TaskFactory GetThreadPoolImpl(object id) => threadPools.GetOrAdd(id, ignored => new TaskFactory());

        protected override string GetCurrentThreadNameImpl() => Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString();

        /// <summary>
        /// Resolves the name against the application's base directory.
        /// </summary>
        protected override ResourceName GetFileNextToBinaryImpl(ResourceName fileName) => new ResourceName(Path.Combine(AppContext.BaseDirectory, fileName.value));

        protected override IValueProvider GetReflectionValueProviderImpl(MemberInfo memberInfo) => new ReflectionValueProvider(memberInfo);

        protected override object CreateUninitializedObjectImpl(Type tp) => FormatterServices.GetUninitializedObject(tp);

        /// <summary>
        /// The app carries one branding: the one it was started for.
        /// </summary>
        protected override PublisherBranding[] GetAllBrandingsImpl() => new[] {getTarget()};

        protected override ITelegramClient GetTelegramClientImpl()
        {
            return new MobileBackend.TeacherSupportApi.TelegramClientImpl(PlatformSettings.ReadChatUrl());
        }

        protected override ILogWriter CreateLogWriterImpl(string logFilename, bool logToConsole, bool makeValidFileName)
        {
            // Only the file name part is cleaned, and each invalid character becomes "_": where
            // ":" is invalid, "logs/a:b.txt" becomes "logs/a_b.txt".
            if (makeValidFileName)
                logFilename = Path.Combine(Path.GetDirectoryName(logFilename) ?? "", string.Join("_", Path.GetFileName(logFilename).Split(Path.GetInvalidFileNameChars())));
            return new LogWriter(logFilename, logToConsole);
        }

        /// <summary>
        /// Accepts connections on the loopback address until cancel completes, each handled on its own task.
        /// </summary>
        protected override async Task RunServerImpl(int portNumber, Func<INetworkClient, Task> clientHandler, Task cancel = null)
        {
            // Listens on loopback only, so other machines cannot connect.
            var listener = new TcpListener(IPAddress.Loopback, portNumber);
            listener.Start();
            try
            {
                // Without a cancel task, stop never completes and the loop runs until an
                // exception.
                var stop = cancel ?? new TaskCompletionSource<bool>().Task;
                while (true)
                {
                    var accept = listener.AcceptTcpClientAsync();
                    // Returns once stop completes first; the pending accept is dropped and the
                    // listener stops in finally.
                    if (await Task.WhenAny(accept, stop).ConfigureAwait(false) == stop)
                        return;
                    var tcpClient = await accept.ConfigureAwait(false);
                    // Not awaited, so the loop goes straight back to accepting; each client is
                    // disposed when its handler ends, even if the handler throws.
                    Task.Run(async () =>
                    {
                        using (var client = new TcpNetworkClient(tcpClient, tcpClient.GetStream()))
                            await clientHandler(client).ConfigureAwait(false);
                    }).NoAwait();
                }
            }
            finally
            {
                // Stops listening on every exit path, including an exception from accept.
                listener.Stop();
            }
        }

        private class LogWriter : ILogWriter
        {
            private readonly StreamWriter file;
            private readonly bool logToConsole;

            public LogWriter(string logFilename, bool logToConsole)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFilename)));
                // Appends to an existing file, writes UTF-8 without a byte order mark, and flushes
                // after each line.
                file = new StreamWriter(logFilename, true, new UTF8Encoding(false)) {AutoFlush = true};
                this.logToConsole = logToConsole;
            }

            public void WriteLine(string line)
            {
                // The lock keeps lines from different threads whole; console output happens
                // outside it.
                lock (file)
                    file.WriteLine(line);
                if (logToConsole)
                    Console.WriteLine(line);
            }

            public void Dispose()
            {
                file.Dispose();
            }
        }
    }
}
