// The local replacement for the app's servers: its state, kept as JSON files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoVia.ClassroomApi;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.TeacherSupportApi;
using SolvoVia.UserData;

namespace Server
{
    /// <summary>
    /// An account: what the app registered, the token that signs it in, and its chats.
    /// </summary>
    public class ServerUser
    {
        public UserId userId;
        public UserProfileData.RegistrationData registrationData;
        public string token;
        public DateTime creationTime;
        public ClassroomId classroom;
        public List<ChatEntry> chats = new List<ChatEntry>();

        /// <summary>
        /// The teacher support bought in the publisher's web shop, which is outside this server: nothing
        /// here adds to it, and it is not kept in the files.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<TeacherSupportFeature> teacherSupport;

        public string email => registrationData?.email;
    }

    public class ChatEntry
    {
        public ChatUserId studentId;
        public ChatId chatId;
        public ChatTopic topic;
    }

    /// <summary>
    /// One user's synchronized rows, each with the revision at which the server stored it.
    /// </summary>
    public class SyncStore
    {
        public ObjectRevision revision;
        public List<SyncedRow> rows = new List<SyncedRow>();
    }

    public class SyncedRow
    {
        public ObjectRevision revision;
        public BaseDatabaseObject row;
    }

    public class ServerClassroom
    {
        public UiClassroom classroom;
        public List<UserId> members = new List<UserId>();
    }

    /// <summary>
    /// A notification for one user, or for every user whose profile meets its conditions when
    /// userId is empty.
    /// </summary>
    public class ServerNotification
    {
        public UserId userId;
        public UserNotificationData notification;
    }

    /// <summary>
    /// Files under the data folder: users.json, classes.json and notifications.json (both seeded
    /// from Seed/ on first start), sync/&lt;user&gt;.json, and the appended records reports.txt,
    /// requested-words.txt, search-inputs.txt and server.log. Callers hold the lock on this object.
    /// </summary>
    public class ServerData
    {
        private readonly string folder;

        public readonly List<ServerUser> users;
        public readonly List<ServerClassroom> classes;
        public readonly List<ServerNotification> notifications;

        public ServerData(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "sync"));
            foreach (var seed in new[] {"classes.json", "notifications.json"})
                if (!File.Exists(Path.Combine(folder, seed)))
                    File.Copy(Path.Combine(AppContext.BaseDirectory, "Seed", seed), Path.Combine(folder, seed));
            users = Load<List<ServerUser>>("users.json") ?? new List<ServerUser>();
            classes = Load<List<ServerClassroom>>("classes.json");
            notifications = Load<List<ServerNotification>>("notifications.json");
        }

        public ServerUser FindUser(UserId userId) => users.FirstOrDefault(u => u.userId == userId);

        public ServerUser FindByEmail(string email) => users.FirstOrDefault(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A new account gets a sign-in token, written to the log as the link a user would be sent.
        /// </summary>
        public ServerUser CreateUser(UserProfileData.RegistrationData registrationData)
        {
            var user = new ServerUser {userId = registrationData.userId, registrationData = registrationData, token = Guid.NewGuid().ToString("N"), creationTime = SystemDate.now};
            users.Add(user);
            SaveUsers();
            Log($"New user {user.userId} {user.email ?? registrationData.facebookId ?? "(anonymous)"}: sign-in token {user.token} (the link parameter user={user.token})");
            return user;
        }

        public void SaveUsers() => Save("users.json", users);

        public void SaveClasses() => Save("classes.json", classes);

        public SyncStore LoadSync(UserId userId) => Load<SyncStore>(SyncFile(userId)) ?? new SyncStore();

        public void SaveSync(UserId userId, SyncStore store) => Save(SyncFile(userId), store);

        /// <summary>
        /// Appends one JSON record with the time and the user to the named file.
        /// </summary>
        public void Append(string file, UserId userId, object record)
        {
            File.AppendAllText(Path.Combine(folder, file), $"{{\"time\":{Json.Serialize(SystemDate.now)},\"user\":{Json.Serialize(userId?.value) ?? "null"},\"record\":{Json.Serialize(record)}}}\n");
        }

        public void Log(string line)
        {
            line = $"{SystemDate.now:yyyy-MM-dd HH:mm:ss} {line}";
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(folder, "server.log"), line + "\n");
        }

        private static string SyncFile(UserId userId) => Path.Combine("sync", string.Concat(userId.value.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_')) + ".json");

        private T Load<T>(string file)
        {
            var path = Path.Combine(folder, file);
            return File.Exists(path) ? Json.Deserialize<T>(File.ReadAllText(path)) : default(T);
        }

        private void Save(string file, object value)
        {
            var path = Path.Combine(folder, file);
            File.WriteAllText(path + ".part", Json.Serialize(value));
            File.Move(path + ".part", path, true);
        }
    }
}
