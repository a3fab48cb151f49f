// Stand-in for Telegram.Net.Core (MTProto client library): the client, on one kept TCP connection to the
// messaging service's stand-in (stubs/Server/Messaging.cs) instead of Telegram's data centres.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telegram.Net.Core.MTProto;
using Telegram.Net.Core.Network;

namespace Telegram.Net.Core
{
    /// <summary>
    /// Keeps the client's session (its auth key and the signed-in user) between runs.
    /// </summary>
    public interface ISessionStore
    {
        /// <summary>
        /// Null when no session was saved.
        /// </summary>
        string Load();

        void Save(string session);
    }

    /// <summary>
    /// Requests go out on the connection and wait for their answer; the updates the server pushes raise
    /// UpdateMessage. A lost connection raises ConnectionStateChanged and is made again every few seconds
    /// until Dispose, raising it again once it is back.
    /// </summary>
    public class TelegramClient : IDisposable
    {
        public const int UPLOAD_PART_SIZE = 512 * 1024;

        private static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan RECONNECT_DELAY = TimeSpan.FromSeconds(2);

        private readonly ISessionStore store;
        private readonly int apiId;
        private readonly string apiHash;
        private readonly string host;
        private readonly int port;
        private readonly SemaphoreSlim connecting = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim writing = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JToken>> pending = new ConcurrentDictionary<int, TaskCompletionSource<JToken>>();
        private readonly object eventsLock = new object();

        private Session session;
        private TcpClient connection;
        private volatile Stream stream;
        private int lastRequestId;
        private bool started;
        private volatile bool disposed;
        private Task events = Task.FromResult(true);

        public event EventHandler<Updates> UpdateMessage;

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        /// <summary>
        /// serverAddress is host:port or tcp://host:port.
        /// </summary>
        public TelegramClient(ISessionStore store, int apiId, string apiHash, string serverAddress)
        {
            this.store = store;
            this.apiId = apiId;
            this.apiHash = apiHash;
            var uri = new Uri(serverAddress.Contains("://") ? serverAddress : "tcp://" + serverAddress);
            host = uri.Host;
            port = uri.Port;
        }

        public UserSelfConstructor authenticatedUser => session?.user;

        public bool IsConnected => stream != null;

        public bool IsUserAuthorized() => authenticatedUser != null;

        /// <summary>
        /// Loads the session and connects; false when the server can't be reached, which is tried again
        /// in the background.
        /// </summary>
        public async Task<bool> Start()
        {
            if (!started)
            {
                started = true;
                var saved = store.Load();
                session = saved == null ? new Session() : Session.Parse(saved);
            }

            try
            {
                await EnsureConnected().ConfigureAwait(false);
                return true;
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                Reconnect().NoAwait();
                return false;
            }
        }

        public void Dispose()
        {
            disposed = true;
            Disconnect();
        }

        #region Requests

        public Task<AuthSentCode> SendCode(string phoneNumber, VerificationCodeDeliveryType tokenDestination = VerificationCodeDeliveryType.NumericCodeViaTelegram)
        {
            return Call<AuthSentCode>("auth.sendCode", new JObject {["phoneNumber"] = phoneNumber, ["type"] = tokenDestination.ToString()});
        }

        public Task<AuthAuthorizationConstructor> SignIn(string phoneNumber, string phoneCodeHash, string code)
        {
            return Authorize("auth.signIn", new JObject {["phoneNumber"] = phoneNumber, ["phoneCodeHash"] = phoneCodeHash, ["phoneCode"] = code});
        }

        public Task<AuthAuthorizationConstructor> SignUp(string phoneNumber, string phoneCodeHash, string code, string firstName, string lastName)
        {
            return Authorize("auth.signUp", new JObject
            {
                ["phoneNumber"] = phoneNumber, ["phoneCodeHash"] = phoneCodeHash, ["phoneCode"] = code, ["firstName"] = firstName, ["lastName"] = lastName,
            });
        }

        public Task<User> ResolveUsername(string username)
        {
            return Call<User>("contacts.resolveUsername", new JObject {["username"] = username});
        }

        public Task<ContactsImportedContactsConstructor> ImportContactByPhoneNumber(string phoneNumber, string firstName, string lastName, bool replace = true)
        {
            return Call<ContactsImportedContactsConstructor>("contacts.importContacts", new JObject
            {
                ["phone"] = phoneNumber, ["firstName"] = firstName, ["lastName"] = lastName, ["replace"] = replace,
            });
        }

        public Task<SentMessage> SendMessage(InputPeer sendTo, string message)
        {
            return Call<SentMessage>("messages.sendMessage", new JObject {["peer"] = Wire.ToToken(sendTo), ["message"] = message});
        }

        public Task<SentMessage> SendMessageToForeignContact(int id, long accessHash, string message)
        {
            return SendMessage(new InputPeerForeignConstructor(id, accessHash), message);
        }

        public Task<MessagesStatedMessage> SendMediaMessage(InputPeer inputPeer, InputMedia media)
        {
            return Call<MessagesStatedMessage>("messages.sendMedia", new JObject {["peer"] = Wire.ToToken(inputPeer), ["media"] = Wire.ToToken(media)});
        }

        /// <summary>
        /// The ids the server deleted.
        /// </summary>
        public Task<List<int>> DeleteMessages(List<int> messageIdsToDelete)
        {
            return Call<List<int>>("messages.deleteMessages", new JObject {["id"] = new JArray(messageIdsToDelete)});
        }

        /// <summary>
        /// Newest first, skipping offset messages; maxId above zero keeps only older messages than it.
        /// </summary>
        public Task<MessagesMessages> GetHistoryForForeignContact(int userId, long accessHash, int offset, int limit, int maxId = -1)
        {
            return Call<MessagesMessages>("messages.getHistory", new JObject
            {
                ["peer"] = Wire.ToToken(new InputPeerForeignConstructor(userId, accessHash)), ["offset"] = offset, ["limit"] = limit, ["maxId"] = maxId,
            });
        }

        public Task<MessagesStatedMessage> CreateChat(string title, List<InputUser> usersToInvite)
        {
            return Call<MessagesStatedMessage>("messages.createChat", new JObject {["title"] = title, ["users"] = Wire.ToToken(usersToInvite)});
        }

        public Task<MessagesStatedMessage> LeaveChat(int chatId)
        {
            return Call<MessagesStatedMessage>("messages.deleteChatUser", new JObject {["chatId"] = chatId, ["userId"] = authenticatedUser?.id ?? 0});
        }

        /// <summary>
        /// There is one data centre: dcId is not used.
        /// </summary>
        public Task<UploadFileConstructor> GetFile(int dcId, InputFileLocation inputFileLocation, int offset, int limit)
        {
            return Call<UploadFileConstructor>("upload.getFile", new JObject {["location"] = Wire.ToToken(inputFileLocation), ["offset"] = offset, ["limit"] = limit});
        }

        public Task<UploadFileConstructor> GetFile(FileLocationConstructor fileLocation, int offset, int limit)
        {
            return GetFile(fileLocation.dcId, new InputFileLocationConstructor(fileLocation.volumeId, fileLocation.localId, fileLocation.secret), offset, limit);
        }

        /// <summary>
        /// Sends the content in parts of UPLOAD_PART_SIZE; the file it returns is sent with a media message.
        /// </summary>
        public async Task<InputFileConstructor> UploadFile(string name, Stream content)
        {
            var file = new InputFileConstructor {id = NewRandomLong(), name = name};
            using (var md5 = MD5.Create())
            {
                var buffer = new byte[UPLOAD_PART_SIZE];
                while (true)
                {
                    var length = 0;
                    for (int read; length < buffer.Length && (read = await content.ReadAsync(buffer, length, buffer.Length - length).ConfigureAwait(false)) > 0;)
                        length += read;
                    if (length == 0 && file.parts > 0)
                        break;
                    var part = new byte[length];
                    Array.Copy(buffer, part, length);
                    md5.TransformBlock(part, 0, length, null, 0);
                    await Call<bool>("upload.saveFilePart", new JObject {["fileId"] = file.id, ["filePart"] = file.parts, ["bytes"] = part}).ConfigureAwait(false);
                    file.parts++;
                    if (length < buffer.Length)
                        break;
                }

                md5.TransformFinalBlock(new byte[0], 0, 0);
                file.md5Checksum = BitConverter.ToString(md5.Hash).Replace("-", "").ToLowerInvariant();
            }

            return file;
        }

        private async Task<AuthAuthorizationConstructor> Authorize(string method, JObject parameters)
        {
            var authorization = await Call<AuthAuthorizationConstructor>(method, parameters).ConfigureAwait(false);
            session.user = authorization.user as UserSelfConstructor;
            SaveSession();
            return authorization;
        }

        /// <summary>
        /// Throws TelegramReqestException with the server's error, IOException when the server can't be
        /// reached, TimeoutException when it doesn't answer.
        /// </summary>
        private async Task<T> Call<T>(string method, JObject parameters)
        {
            if (!started)
                throw new InvalidOperationException("Start the client first.");
            var result = await Send(method, parameters).ConfigureAwait(false);
            return Wire.FromToken<T>(result);
        }

        private async Task<JToken> Send(string method, JObject parameters)
        {
            if (method != "initConnection")
                await EnsureConnected().ConfigureAwait(false);
            var target = stream ?? throw new IOException("Not connected to the messaging service at " + host + ":" + port);
            var id = Interlocked.Increment(ref lastRequestId);
            var answer = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = answer;
            try
            {
                await writing.WaitAsync().ConfigureAwait(false);
                try
                {
                    await Wire.WriteLine(target, new JObject {["id"] = id, ["method"] = method, ["params"] = parameters}).ConfigureAwait(false);
                }
                finally
                {
                    writing.Release();
                }

                if (await Task.WhenAny(answer.Task, Task.Delay(REQUEST_TIMEOUT)).ConfigureAwait(false) != answer.Task)
                    throw new TimeoutException($"No answer to {method} from the messaging service");
                return await answer.Task.ConfigureAwait(false);
            }
            finally
            {
                pending.TryRemove(id, out _);
            }
        }

        #endregion

        #region Connection

        private class Session
        {
            public string authKey;
            public UserSelfConstructor user;

            public static Session Parse(string saved)
            {
                var json = JObject.Parse(saved);
                return new Session {authKey = (string) json["authKey"], user = Wire.FromToken<UserSelfConstructor>(json["user"])};
            }

            public override string ToString()
            {
                return new JObject {["authKey"] = authKey, ["user"] = Wire.ToToken(user)}.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        private void SaveSession()
        {
            store.Save(session.ToString());
        }

        /// <summary>
        /// Connects and introduces the session's auth key. The server answers with the key to use (a new
        /// one when it doesn't know the session's) and the user signed in with it, if any.
        /// </summary>
        private async Task EnsureConnected()
        {
            if (stream != null)
                return;
            await connecting.WaitAsync().ConfigureAwait(false);
            try
            {
                if (stream != null)
                    return;
                if (disposed)
                    throw new ObjectDisposedException(nameof(TelegramClient));
                var client = new TcpClient();
                try
                {
                    await client.ConnectAsync(host, port).ConfigureAwait(false);
                }
                catch (SocketException e)
                {
                    client.Dispose();
                    throw new IOException($"Can't reach the messaging service at {host}:{port}: {e.Message}", e);
                }

                connection = client;
                stream = client.GetStream();
                ReadUpdates(client, new StreamReader(stream, new UTF8Encoding(false))).NoAwait();
                // The welcome answer hands the auth key to the client here, whereas in MTProto the
                // client and server create the auth key together through a Diffie–Hellman exchange
                // and never send it.
                var welcome = await Send("initConnection", new JObject {["apiId"] = apiId, ["apiHash"] = apiHash, ["authKey"] = session.authKey}).ConfigureAwait(false);
                session.authKey = (string) welcome["authKey"];
                session.user = Wire.FromToken<UserSelfConstructor>(welcome["user"]);
                SaveSession();
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
            finally
            {
                connecting.Release();
            }

            Raise(() => ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs {isConnected = true}));
        }

        private async Task ReadUpdates(TcpClient client, StreamReader reader)
        {
            try
            {
                for (JObject line; (line = await Wire.ReadLine(reader).ConfigureAwait(false)) != null;)
                {
                    if (line["update"] != null)
                    {
                        var update = Wire.FromToken<Updates>(line["update"]);
                        Raise(() => UpdateMessage?.Invoke(this, update));
                    }
                    else if (pending.TryGetValue((int) line["id"], out var answer))
                    {
                        if (line["error"] != null)
                            answer.TrySetException(new TelegramReqestException((string) line["error"]));
                        else
                            answer.TrySetResult(line["result"]);
                    }
                }
            }
            catch (Exception)
            {
                // the connection broke: handled as its end
            }

            if (connection != client)
                return;
            Disconnect();
            if (disposed)
                return;
            Raise(() => ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs {isConnected = false}));
            Reconnect().NoAwait();
        }

        private async Task Reconnect()
        {
            while (!disposed && stream == null)
            {
                await Task.Delay(RECONNECT_DELAY).ConfigureAwait(false);
                try
                {
                    await EnsureConnected().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // tried again after the delay
                }
            }
        }

        private void Disconnect()
        {
            var client = connection;
            connection = null;
            stream = null;
            client?.Dispose();
            foreach (var request in pending.Values)
                request.TrySetException(new IOException("The connection to the messaging service was lost"));
        }

        /// <summary>
        /// Events are raised one after the other, in the order they came, off the connection's reader.
        /// </summary>
        private void Raise(Action raise)
        {
            lock (eventsLock)
                events = events.ContinueWith(previous => raise(), TaskScheduler.Default);
        }

        private static long NewRandomLong()
        {
            var bytes = new byte[8];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return BitConverter.ToInt64(bytes, 0);
        }

        #endregion
    }

    internal static class TaskExtensions
    {
        public static void NoAwait(this Task task)
        {
        }
    }
}
