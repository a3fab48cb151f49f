// Stand-in for Telegram's messaging service, which the chat with a teacher reaches through Telegram.Net.Core: a small
// working replacement on loopback, speaking the wire of the library's stand-in (stubs/Telegram.Net.Core/Wire.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JallatiaPlatform.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telegram.Net.Core.MTProto;
using Telegram.Net.Core.Network;

namespace Server
{
    /// <summary>
    /// Accounts signed up and in by phone with a code (written to the log where an SMS would carry it), contacts,
    /// user names, group chats, messages and photos, kept in the data folder: messaging.json, photos/ and
    /// messaging.log. The chat bots and teachers of every branding configuration in the content folder have
    /// accounts from the start. A teacher answers from the server's side with the command
    /// "reply &lt;student's phone, @user name or id&gt; [@bot] &lt;text&gt;" (or "photo ... &lt;file&gt;"): the student
    /// receives it from the chat bot the student last wrote to.
    /// </summary>
    public sealed class MessagingService : IDisposable
    {
        private const string USAGE = "Commands: reply <phone|@username|id> [@bot] <text>; photo <phone|@username|id> [@bot] <file>; users";
        private const string START_COMMAND = "/start";
        private static readonly TimeSpan CODE_LIFETIME = TimeSpan.FromMinutes(5);

        public class Account
        {
            public int id;
            public long accessHash;
            public string phone;
            public string firstName;
            public string lastName;
            public string username;
            public bool bot;
            public List<int> contacts = new List<int>();
            public int lastBotId;
        }

        public class GroupChat
        {
            public int id;
            public string title;
            public List<int> members = new List<int>();
        }

        public class StoredMessage
        {
            public int id;
            public int fromId;
            public int toUserId;
            public int toChatId;
            public int date;
            public string text;
            public long photoId;
            public bool service;
        }

        public class StoredPhoto
        {
            public long id;
            public long secret;
            public int w;
            public int h;
            public int size;
        }

        public class Data
        {
            public int lastUserId = 1000;
            public int lastMessageId;
            public int lastChatId;
            public long lastPhotoId;
            public int pts;
            public List<Account> accounts = new List<Account>();
            public Dictionary<string, int> authKeys = new Dictionary<string, int>();
            public List<GroupChat> chats = new List<GroupChat>();
            public List<StoredMessage> messages = new List<StoredMessage>();
            public List<StoredPhoto> photos = new List<StoredPhoto>();
        }

        private class PendingCode
        {
            public string phone;
            public string code;
            public DateTime expires;
        }

        private class Connection
        {
            public TcpClient tcp;
            public Stream stream;
            public string authKey;
            public readonly SemaphoreSlim writing = new SemaphoreSlim(1, 1);
            public readonly Dictionary<long, Dictionary<int, byte[]>> uploads = new Dictionary<long, Dictionary<int, byte[]>>();

            public async Task Send(JObject line)
            {
                await writing.WaitAsync().ConfigureAwait(false);
                try
                {
                    await Wire.WriteLine(stream, line).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // the connection is gone; its reader ends it
                }
                finally
                {
                    writing.Release();
                }
            }
        }

        private class Push
        {
            public int userId;
            public Updates update;
        }

        /// <summary>
        /// An error answer, named as Telegram names it.
        /// </summary>
        private class RpcError : Exception
        {
            public RpcError(string error) : base(error)
            {
            }
        }

        private readonly string dataFolder;
        private readonly Data data;
        private readonly Dictionary<string, PendingCode> codes = new Dictionary<string, PendingCode>();
        private readonly List<Connection> connections = new List<Connection>();
        private readonly TcpListener listener;
        private readonly object logLock = new object();
        private volatile bool stopped;

        public readonly Task running;

        /// <summary>
        /// The setting SOLVOVIA_CHAT_URL, as the app reads it.
        /// </summary>
        public static string ReadAddress() => PlatformSettings.ReadChatUrl();

        /// <summary>
        /// Serves until cancel, taking the teacher's commands from standard input.
        /// </summary>
        public static async Task Run(string address, string dataFolder, string contentFolder, CancellationToken cancel)
        {
            using (var service = Start(address, dataFolder, contentFolder))
            {
                new Thread(() =>
                {
                    for (string line; (line = Console.In.ReadLine()) != null;)
                        if (line.Trim() != "")
                            Console.WriteLine(service.Execute(line));
                }) {IsBackground = true, Name = "Messaging commands"}.Start();
                await Task.WhenAny(service.running, Task.Delay(Timeout.Infinite, cancel)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Listens before it returns; address is tcp://host:port or host:port on loopback.
        /// </summary>
        public static MessagingService Start(string address, string dataFolder, string contentFolder) => new MessagingService(address, dataFolder, contentFolder);

        private MessagingService(string address, string dataFolder, string contentFolder)
        {
            var uri = new Uri(address.Contains("://") ? address : "tcp://" + address);
            var ip = uri.IsLoopback && uri.Host == "localhost" ? IPAddress.Loopback : IPAddress.TryParse(uri.Host, out var parsed) ? parsed : IPAddress.None;
            if (!IPAddress.IsLoopback(ip))
                throw new ArgumentException("The messaging service listens on loopback only, not on " + address);
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(Path.Combine(dataFolder, "photos"));
            var file = Path.Combine(dataFolder, "messaging.json");
            data = File.Exists(file) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(file)) : new Data();
            SeedAccounts(Path.Combine(contentFolder, "Resources", "BrandingConfigurations"));
            Save();
            listener = new TcpListener(ip, uri.Port);
            listener.Start();
            Log($"Messaging service on {address}, data in {dataFolder}. {USAGE}");
            running = Accept();
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (connections)
                foreach (var connection in connections)
                    connection.tcp.Dispose();
        }

        /// <summary>
        /// The chat bots and teacher phones of the branding configurations' chat features.
        /// </summary>
        private void SeedAccounts(string brandingFolder)
        {
            var files = Directory.Exists(brandingFolder) ? Directory.GetFiles(brandingFolder, "*.json") : new string[0];
            foreach (var chatFeature in files.Select(f => JObject.Parse(File.ReadAllText(f)).SelectToken("branding.mobile.chatFeature")).OfType<JObject>())
            {
                foreach (var bot in (chatFeature["chatBotUsernames"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    if (ByUsername((string) bot.Value) == null)
                        Log($"Chat bot @{NewAccount(null, (string) bot.Value, null, (string) bot.Value, true).username} for {bot.Name}");
                foreach (var teacher in (chatFeature["chatPhones"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    if (NormalizePhone((string) teacher.Value) is string phone && ByPhone(phone) == null)
                        Log($"Teacher +{NewAccount(phone, "Teacher", teacher.Name, null, false).phone} for {teacher.Name}");
            }
        }

        #region Connections

        private async Task Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                _ = Task.Run(() => Serve(tcp));
            }
        }

        private async Task Serve(TcpClient tcp)
        {
            var connection = new Connection {tcp = tcp, stream = tcp.GetStream()};
            lock (connections)
                connections.Add(connection);
            try
            {
                var reader = new StreamReader(connection.stream, new UTF8Encoding(false));
                for (JObject request; (request = await Wire.ReadLine(reader).ConfigureAwait(false)) != null;)
                {
                    var pushes = new List<Push>();
                    var answer = new JObject {["id"] = request["id"]};
                    try
                    {
                        lock (data)
                        {
                            answer["result"] = Handle(connection, (string) request["method"], request["params"] as JObject ?? new JObject(), pushes);
                            Save();
                        }
                    }
                    catch (RpcError e)
                    {
                        // Only the error's name goes back to the client; Telegram's rpc_error
                        // answer also carries a numeric error code, such as 400 or 401, next to
                        // the name.
                        answer["error"] = e.Message;
                    }
                    catch (Exception e)
                    {
                        answer["error"] = e is JsonException || e is InvalidCastException || e is FormatException || e is ArgumentException ? "INPUT_REQUEST_INVALID" : "INTERNAL";
                        Log($"{request["method"]}: {e}");
                    }

                    await connection.Send(answer).ConfigureAwait(false);
                    await Deliver(pushes, connection).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is JsonException)
            {
                // the client went away, or sent what isn't the wire
            }
            finally
            {
                lock (connections)
                    connections.Remove(connection);
                tcp.Dispose();
            }
        }

        /// <summary>
        /// To every connection signed in as the update's user but the one the change came from.
        /// </summary>
        private async Task Deliver(List<Push> pushes, Connection except)
        {
            foreach (var push in pushes)
            {
                List<Connection> targets;
                lock (data)
                lock (connections)
                    targets = connections.Where(c => c != except && c.authKey != null && data.authKeys.TryGetValue(c.authKey, out var userId) && userId == push.userId).ToList();
                foreach (var target in targets)
                    await target.Send(new JObject {["update"] = Wire.ToToken(push.update)}).ConfigureAwait(false);
            }
        }

        #endregion

        #region Requests

        private JToken Handle(Connection connection, string method, JObject p, List<Push> pushes)
        {
            switch (method)
            {
                case "initConnection":
                    if ((int) p["apiId"] <= 0 || string.IsNullOrEmpty((string) p["apiHash"]))
                        throw new RpcError("API_ID_INVALID");
                    var authKey = (string) p["authKey"];
                    if (authKey == null || !data.authKeys.ContainsKey(authKey))
                        data.authKeys[authKey = NewKey()] = 0;
                    connection.authKey = authKey;
                    var user = data.accounts.FirstOrDefault(a => a.id == data.authKeys[authKey]);
                    return new JObject {["authKey"] = authKey, ["user"] = Wire.ToToken(user == null ? null : UserOf(user, user))};
                case "auth.sendCode":
                    return SendCode(p);
                case "auth.signIn":
                case "auth.signUp":
                    return Wire.ToToken(SignInOrUp(connection, method == "auth.signUp", p));
            }

            var me = data.accounts.FirstOrDefault(a => connection.authKey != null && data.authKeys.TryGetValue(connection.authKey, out var id) && a.id == id)
                     ?? throw new RpcError("AUTH_KEY_UNREGISTERED");
            switch (method)
            {
                case "contacts.resolveUsername":
                    return Wire.ToToken(UserOf(me, ByUsername(((string) p["username"] ?? "").TrimStart('@')) ?? throw new RpcError("USERNAME_NOT_OCCUPIED")));
                case "contacts.importContacts":
                    // The request names a single phone, read from params.phone. Telegram's
                    // contacts.importContacts takes a list of contacts in one call.
                    var contact = NormalizePhone((string) p["phone"]) is string phone ? ByPhone(phone) : null;
                    if (contact != null && contact != me && !me.contacts.Contains(contact.id))
                        me.contacts.Add(contact.id);
                    return Wire.ToToken(new ContactsImportedContactsConstructor {users = contact == null || contact == me ? new List<User>() : new List<User> {UserOf(me, contact)}});
                case "messages.sendMessage":
                    var text = (string) p["message"];
                    if (string.IsNullOrWhiteSpace(text))
                        throw new RpcError("MESSAGE_EMPTY");
                    var sent = NewMessage(me, Peer(me, p["peer"]), text, 0, pushes);
                    return Wire.ToToken(new SentMessageConstructor(sent.id, sent.date, data.pts, 0));
                case "messages.sendMedia":
                    var to = Peer(me, p["peer"]);
                    var file = (Wire.FromToken<InputMedia>(p["media"]) as InputMediaUploadedPhotoConstructor ?? throw new RpcError("MEDIA_INVALID")).file as InputFileConstructor;
                    var photo = StorePhoto(Uploaded(connection, file));
                    var withPhoto = NewMessage(me, to, "", photo.id, pushes);
                    return Wire.ToToken(new MessagesStatedMessageConstructor(View(me, withPhoto), new List<Telegram.Net.Core.MTProto.Chat>(), new List<User> {UserOf(me, to)}, data.pts, 0));
                case "messages.deleteMessages":
                    return new JArray(DeleteMessages(me, p["id"].ToObject<List<int>>(), pushes));
                case "messages.getHistory":
                    return Wire.ToToken(History(me, Peer(me, p["peer"]), (int) p["offset"], (int) p["limit"], (int) p["maxId"]));
                case "messages.createChat":
                    return Wire.ToToken(CreateChat(me, (string) p["title"], Wire.FromToken<List<InputUser>>(p["users"]), pushes));
                case "messages.deleteChatUser":
                    return Wire.ToToken(LeaveChat(me, (int) p["chatId"], (int) p["userId"], pushes));
                case "upload.saveFilePart":
                    var part = (int) p["filePart"];
                    var bytes = p["bytes"].ToObject<byte[]>();
                    if (part < 0 || part >= 4000)
                        throw new RpcError("FILE_PART_INVALID");
                    if (bytes.Length > Telegram.Net.Core.TelegramClient.UPLOAD_PART_SIZE)
                        throw new RpcError("FILE_PART_TOO_BIG");
                    var fileId = (long) p["fileId"];
                    if (!connection.uploads.ContainsKey(fileId))
                        connection.uploads[fileId] = new Dictionary<int, byte[]>();
                    connection.uploads[fileId][part] = bytes;
                    return true;
                case "upload.getFile":
                    return Wire.ToToken(GetFile(Wire.FromToken<InputFileLocation>(p["location"]) as InputFileLocationConstructor, (int) p["offset"], (int) p["limit"]));
                default:
                    throw new RpcError("METHOD_INVALID");
            }
        }

        private JToken SendCode(JObject p)
        {
            var phone = NormalizePhone((string) p["phoneNumber"]);
            var account = phone == null ? null : ByPhone(phone);
            if (phone == null || account != null && account.bot)
                throw new RpcError("PHONE_NUMBER_INVALID");
            var code = RandomNumberGenerator.GetInt32(10000, 100000).ToString();
            var hash = NewKey().Substring(0, 18);
            codes[hash] = new PendingCode {phone = phone, code = code, expires = DateTime.UtcNow + CODE_LIFETIME};
            Log($"Code for +{phone} by {(string) p["type"] ?? "sms"}: {code}");
            return Wire.ToToken(new AuthSentCode {phoneRegistered = account != null, phoneCodeHash = hash});
        }

        private AuthAuthorizationConstructor SignInOrUp(Connection connection, bool signUp, JObject p)
        {
            var phone = NormalizePhone((string) p["phoneNumber"]) ?? throw new RpcError("PHONE_NUMBER_INVALID");
            var code = (string) p["phoneCode"];
            if (string.IsNullOrWhiteSpace(code))
                throw new RpcError("PHONE_CODE_EMPTY");
            if (!codes.TryGetValue((string) p["phoneCodeHash"] ?? "", out var pending) || pending.phone != phone || pending.expires < DateTime.UtcNow)
                throw new RpcError("PHONE_CODE_EXPIRED");
            if (pending.code != code.Trim())
                throw new RpcError("PHONE_CODE_INVALID");
            var account = ByPhone(phone);
            if (!signUp && account == null)
                throw new RpcError("PHONE_NUMBER_UNOCCUPIED");
            if (signUp && account != null)
                throw new RpcError("PHONE_NUMBER_OCCUPIED");
            codes.Remove((string) p["phoneCodeHash"]);
            account = account ?? NewAccount(phone, (string) p["firstName"] ?? "", (string) p["lastName"] ?? "", null, false);
            data.authKeys[connection.authKey ?? throw new RpcError("AUTH_KEY_UNREGISTERED")] = account.id;
            Log($"+{phone} {(signUp ? "signed up" : "signed in")} as user {account.id}");
            return new AuthAuthorizationConstructor {user = UserOf(account, account)};
        }

        /// <summary>
        /// A user the caller names by id and access hash.
        /// </summary>
        private Account Peer(Account me, JToken peer)
        {
            var foreign = Wire.FromToken<InputPeer>(peer) as InputPeerForeignConstructor;
            // A user who names himself is refused with PEER_ID_INVALID. Telegram lets an account
            // send messages to itself.
            return data.accounts.FirstOrDefault(a => foreign != null && a.id == foreign.userId && a.accessHash == foreign.accessHash && a != me)
                   ?? throw new RpcError("PEER_ID_INVALID");
        }

        private StoredMessage NewMessage(Account from, Account to, string text, long photoId, List<Push> pushes)
        {
            var message = new StoredMessage {id = ++data.lastMessageId, fromId = from.id, toUserId = to.id, date = Now(), text = text, photoId = photoId};
            data.messages.Add(message);
            data.pts++;
            if (to.bot)
            {
                from.lastBotId = to.id;
                if (text != START_COMMAND)
                    Log($"Message {message.id} from +{from.phone} ({from.firstName} {from.lastName}) to @{to.username}: {(photoId != 0 ? $"photo {PhotoFile(photoId)}" : text)}; answer with: reply +{from.phone} <text>");
            }

            // Plain text reaches the recipient in the short form, as Telegram sends it.
            Updates toRecipient = photoId == 0
                ? new UpdateShortMessageConstructor {id = message.id, fromId = from.id, message = text, date = message.date}
                : new UpdatesConstructor {updates = new List<Update> {new UpdateNewMessageConstructor {message = View(to, message)}}};
            pushes.Add(new Push {userId = to.id, update = toRecipient});
            pushes.Add(new Push {userId = from.id, update = new UpdatesConstructor {updates = new List<Update> {new UpdateNewMessageConstructor {message = View(from, message)}}}});
            return message;
        }

        private List<int> DeleteMessages(Account me, List<int> ids, List<Push> pushes)
        {
            var deleted = data.messages.Where(m => ids.Contains(m.id) && !m.service && m.toChatId == 0 && (m.fromId == me.id || m.toUserId == me.id)).ToList();
            foreach (var message in deleted)
            {
                data.messages.Remove(message);
                var update = new UpdatesConstructor {updates = new List<Update> {new UpdateDeleteMessagesConstructor {messages = new List<int> {message.id}}}};
                pushes.Add(new Push {userId = message.fromId, update = update});
                pushes.Add(new Push {userId = message.toUserId, update = update});
            }

            return deleted.Select(m => m.id).ToList();
        }

        private MessagesMessagesConstructor History(Account me, Account peer, int offset, int limit, int maxId)
        {
            var messages = data.messages
                .Where(m => m.toChatId == 0 && (m.fromId == me.id && m.toUserId == peer.id || m.fromId == peer.id && m.toUserId == me.id) && (maxId <= 0 || m.id < maxId))
                .OrderByDescending(m => m.id).Skip(Math.Max(offset, 0)).Take(limit > 0 ? limit : 100);
            return new MessagesMessagesConstructor(messages.Select(m => View(me, m)).ToList(), new List<Telegram.Net.Core.MTProto.Chat>(), new List<User> {UserOf(me, peer), UserOf(me, me)});
        }

        private MessagesStatedMessageConstructor CreateChat(Account me, string title, List<InputUser> invited, List<Push> pushes)
        {
            if (string.IsNullOrWhiteSpace(title))
                throw new RpcError("CHAT_TITLE_EMPTY");
            var members = invited.Select(u =>
                u is InputUserContactConstructor c && me.contacts.Contains(c.userId) ? data.accounts.First(a => a.id == c.userId)
                : u is InputUserForeignConstructor f ? data.accounts.FirstOrDefault(a => a.id == f.userId && a.accessHash == f.accessHash)
                : null).ToList();
            if (members.Contains(null) || members.Count == 0)
                throw new RpcError("USER_ID_INVALID");
            var chat = new GroupChat {id = ++data.lastChatId, title = title, members = new[] {me}.Concat(members).Select(a => a.id).Distinct().ToList()};
            data.chats.Add(chat);
            Log($"Chat {chat.id} \"{title}\" made by +{me.phone} with {string.Join(", ", members.Select(Name))}");
            return ChatEvent(me, chat, "created", members, pushes);
        }

        private MessagesStatedMessageConstructor LeaveChat(Account me, int chatId, int userId, List<Push> pushes)
        {
            var chat = data.chats.FirstOrDefault(c => c.id == chatId && c.members.Contains(me.id)) ?? throw new RpcError("CHAT_ID_INVALID");
            // Here a member can only remove himself from a group. In Telegram's
            // messages.deleteChatUser, the chat's creator may also remove other members.
            if (userId != 0 && userId != me.id)
                throw new RpcError("USER_NOT_PARTICIPANT");
            chat.members.Remove(me.id);
            return ChatEvent(me, chat, "left", new List<Account>(), pushes);
        }

        /// <summary>
        /// The service message announcing a change of the chat, sent to its members.
        /// </summary>
        private MessagesStatedMessageConstructor ChatEvent(Account me, GroupChat chat, string action, List<Account> users, List<Push> pushes)
        {
            var message = new StoredMessage {id = ++data.lastMessageId, fromId = me.id, toChatId = chat.id, date = Now(), text = action, service = true};
            data.messages.Add(message);
            data.pts++;
            foreach (var member in chat.members.Where(m => m != me.id))
                pushes.Add(new Push {userId = member, update = new UpdatesConstructor {updates = new List<Update> {new UpdateNewMessageConstructor {message = View(null, message)}}}});
            var chatView = new ChatConstructor {id = chat.id, title = chat.title, participantsCount = chat.members.Count};
            return new MessagesStatedMessageConstructor(View(me, message), new List<Telegram.Net.Core.MTProto.Chat> {chatView}, users.Select(u => UserOf(me, u)).ToList(), data.pts, 0);
        }

        private byte[] Uploaded(Connection connection, InputFileConstructor file)
        {
            if (file == null || !connection.uploads.TryGetValue(file.id, out var parts) || file.parts <= 0 || Enumerable.Range(0, file.parts).Any(i => !parts.ContainsKey(i)))
                throw new RpcError("FILE_PARTS_INVALID");
            connection.uploads.Remove(file.id);
            var bytes = Enumerable.Range(0, file.parts).SelectMany(i => parts[i]).ToArray();
            if (file.md5Checksum != null && file.md5Checksum != BitConverter.ToString(MD5.HashData(bytes)).Replace("-", "").ToLowerInvariant())
                throw new RpcError("MD5_CHECKSUM_INVALID");
            return bytes;
        }

        private StoredPhoto StorePhoto(byte[] bytes)
        {
            var size = ImageSize(bytes) ?? throw new RpcError("PHOTO_INVALID_DIMENSIONS");
            // The uploaded bytes are written as they came, and only one size, the original, is
            // recorded. Telegram converts an uploaded photo and keeps several sizes of it,
            // thumbnails included.
            var photo = new StoredPhoto {id = ++data.lastPhotoId, secret = BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8), 0), w = size.w, h = size.h, size = bytes.Length};
            File.WriteAllBytes(PhotoFile(photo.id), bytes);
            data.photos.Add(photo);
            return photo;
        }

        private UploadFileConstructor GetFile(InputFileLocationConstructor location, int offset, int limit)
        {
            var photo = data.photos.FirstOrDefault(f => location != null && f.id == location.volumeId && f.secret == location.secret && location.localId == 1);
            if (photo == null || !File.Exists(PhotoFile(photo.id)))
                throw new RpcError("LOCATION_INVALID");
            // Any offset from zero up and any positive limit is served; an offset past the end
            // gives an empty array. Telegram's upload.getFile requires offset and limit to be
            // multiples of a fixed block size.
            if (offset < 0 || limit <= 0)
                throw new RpcError("LIMIT_INVALID");
            return new UploadFileConstructor {bytes = File.ReadAllBytes(PhotoFile(photo.id)).Skip(offset).Take(limit).ToArray()};
        }

        #endregion

        #region Teacher's commands

        /// <summary>
        /// Runs one command line and says what it did.
        /// </summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries);
            var pushes = new List<Push>();
            string said;
            lock (data)
            {
                if (words.Length == 1 && words[0] == "users")
                    return string.Join("\n", data.accounts.Select(a => $"{a.id} {Name(a)}{(a.bot ? " (bot)" : "")}"));
                if (words.Length < 3 || words[0] != "reply" && words[0] != "photo")
                    return USAGE;
                var student = FindAccount(words[1]);
                if (student == null || student.bot)
                    return $"No user {words[1]}";
                var rest = words[2];
                var bot = data.accounts.FirstOrDefault(a => a.bot && a.id == student.lastBotId);
                if (rest.StartsWith("@"))
                {
                    var parts = rest.Split(new[] {' '}, 2);
                    bot = ByUsername(parts[0].Substring(1));
                    rest = parts.Length > 1 ? parts[1] : "";
                }

                if (rest.Trim() == "")
                    return USAGE;
                if (bot == null || !bot.bot)
                    return $"{Name(student)} has not written to a chat bot; name one: {words[0]} {words[1]} @<bot> ...";
                try
                {
                    var message = words[0] == "reply"
                        ? NewMessage(bot, student, rest, 0, pushes)
                        : NewMessage(bot, student, "", StorePhoto(File.ReadAllBytes(rest)).id, pushes);
                    Save();
                    said = $"Sent message {message.id} from @{bot.username} to {Name(student)}";
                }
                catch (Exception e) when (e is RpcError || e is IOException)
                {
                    return $"Not sent: {e.Message}";
                }
            }

            Deliver(pushes, null).Wait();
            Log(said);
            return said;
        }

        private Account FindAccount(string name)
        {
            if (name.StartsWith("@"))
                return ByUsername(name.Substring(1));
            return (int.TryParse(name, out var id) && !name.StartsWith("+") ? data.accounts.FirstOrDefault(a => a.id == id) : null)
                   ?? (NormalizePhone(name) is string phone ? ByPhone(phone) : null);
        }

        #endregion

        #region Data

        private Account NewAccount(string phone, string firstName, string lastName, string username, bool bot)
        {
            // Each account has one access hash, and every other user who sees it gets that same
            // hash. In Telegram the access hash of a user is specific to the account that asks for
            // it.
            var account = new Account
            {
                id = ++data.lastUserId, accessHash = BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8), 0),
                phone = phone, firstName = firstName, lastName = lastName, username = username, bot = bot,
            };
            data.accounts.Add(account);
            return account;
        }

        private Account ByPhone(string phone) => data.accounts.FirstOrDefault(a => a.phone == phone);

        private Account ByUsername(string username) => data.accounts.FirstOrDefault(a => a.username != null && string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase));

        private static string Name(Account a) => a.username != null ? "@" + a.username : $"+{a.phone} ({a.firstName} {a.lastName})";

        /// <summary>
        /// As the viewer sees the user: itself, a contact or a stranger.
        /// </summary>
        private static User UserOf(Account viewer, Account user)
        {
            if (viewer == user)
                return new UserSelfConstructor {id = user.id, phone = user.phone};
            if (viewer.contacts.Contains(user.id))
                return new UserContactConstructor {id = user.id, accessHash = user.accessHash};
            return new UserForeignConstructor {id = user.id, accessHash = user.accessHash};
        }

        private Message View(Account viewer, StoredMessage m)
        {
            Peer to = m.toChatId != 0 ? new PeerChatConstructor {chatId = m.toChatId} : (Peer) new PeerUserConstructor {userId = m.toUserId};
            if (m.service)
                return new MessageServiceConstructor {id = m.id, fromId = m.fromId, toId = to, date = m.date};
            var photo = data.photos.FirstOrDefault(f => f.id == m.photoId);
            return new MessageConstructor
            {
                id = m.id, fromId = m.fromId, toId = to, date = m.date, message = m.text, sentByCurrentUser = viewer != null && m.fromId == viewer.id,
                media = photo == null ? new MessageMediaEmptyConstructor() : (MessageMedia) new MessageMediaPhotoConstructor
                {
                    photo = new PhotoConstructor
                    {
                        id = photo.id,
                        sizes = new List<PhotoSize>
                        {
                            new PhotoSizeConstructor {location = new FileLocationConstructor {dcId = 1, volumeId = photo.id, localId = 1, secret = photo.secret}, w = photo.w, h = photo.h, size = photo.size},
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Digits only, without the leading + or 00; null unless 7 to 15 digits.
        /// </summary>
        private static string NormalizePhone(string phone)
        {
            var digits = new string((phone ?? "").Where(c => !" -()./".Contains(c)).ToArray());
            digits = digits.StartsWith("+") ? digits.Substring(1) : digits.StartsWith("00") ? digits.Substring(2) : digits;
            return digits.Length >= 7 && digits.Length <= 15 && digits.All(char.IsDigit) ? digits : null;
        }

        /// <summary>
        /// Width and height of a PNG or JPEG; null for anything else.
        /// </summary>
        private static (int w, int h)? ImageSize(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return null;
            for (var i = 2; i + 9 < b.Length && b[i] == 0xFF;)
            {
                var marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                i += 2 + ((b[i + 2] << 8) | b[i + 3]);
            }

            return null;
        }

        private string PhotoFile(long id) => Path.Combine(dataFolder, "photos", id.ToString());

        private static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        private static int Now() => (int) DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private void Save()
        {
            var file = Path.Combine(dataFolder, "messaging.json");
            File.WriteAllText(file + ".part", JsonConvert.SerializeObject(data));
            File.Move(file + ".part", file, true);
        }

        private void Log(string line)
        {
            line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}";
            Console.WriteLine(line);
            lock (logLock)
                File.AppendAllText(Path.Combine(dataFolder, "messaging.log"), line + "\n");
        }

        #endregion
    }
}
