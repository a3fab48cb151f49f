// The local replacement for the app's servers: synchronization (ISynchronizationService), classes
// (IClassroomStudentService), teacher support (ITeacherSupportService) and the main server's
// notifications and reports (IJallatiaServer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SolvoVia;
using SolvoVia.ClassroomApi;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.TeacherSupportApi;
using SolvoVia.UserData;
using static SolvoVia.CoreFeedbackApi;

namespace Server
{
    public class SyncService
    {
        private const long NEXT_REQUEST_DELAY_SECONDS = 60;

        private readonly ServerData data;

        public SyncService(ServerData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Stores each row the caller sent at a new revision unless the server holds a newer copy,
        /// which goes back instead. Returns the rows stored after lastSeenRevision that this call
        /// did not send, and the latest revision.
        /// </summary>
        public SyncResponse Synchronize(ObjectRevision lastSeenRevision, List<BaseDatabaseObject> userObjects, UserId caller)
        {
            var store = data.LoadSync(Caller(caller));
            var sent = new HashSet<string>();
            var updates = new List<BaseDatabaseObject>();
            foreach (var row in userObjects ?? new List<BaseDatabaseObject>())
            {
                sent.Add(Key(row));
                var stored = store.rows.Find(r => Key(r.row) == Key(row));
                if (stored != null && !row.IsNewerVersionOf(stored.row))
                {
                    updates.Add(stored.row);
                    continue;
                }
                store.rows.Remove(stored);
                store.revision = (store.revision ?? new ObjectRevision()).next;
                store.rows.Add(new SyncedRow {revision = store.revision, row = row});
                // The account's registration is the one that counts (the app takes it from this reply after a
                // sign-in): a profile sent with another one, e.g. the fresh profile a device makes when it signs
                // in again, is stored with the account's and goes back.
                var account = row is UserProfileData ? data.FindUser(caller)?.registrationData : null;
                if (account != null && !account.isAnonymous && (((UserProfileData)row).registrationData.email != account.email || ((UserProfileData)row).registrationData.facebookId != account.facebookId))
                {
                    ((UserProfileData)row).registrationData = account;
                    updates.Add(row);
                }
            }
            var seen = lastSeenRevision ?? new ObjectRevision();
            updates.AddRange(store.rows.Where(r => r.revision > seen && !sent.Contains(Key(r.row))).Select(r => r.row));
            data.SaveSync(caller, store);
            return new SyncResponse(updates, store.revision ?? new ObjectRevision(), NEXT_REQUEST_DELAY_SECONDS);
        }

        /// <summary>
        /// The notifications for this user or for everyone whose conditions the profile meets,
        /// except those already shown.
        /// </summary>
        public UserNotificationData[] GetUserNotifications(UserProfileData userProfile, HashSet<NotificationId> shownNotificationIds)
        {
            return data.notifications
                .Where(n => n.userId == null || n.userId == userProfile.registrationData.userId)
                .Select(n => n.notification)
                .Where(n => shownNotificationIds == null || !shownNotificationIds.Contains(n.id))
                .Where(n => n.conditions == null || n.conditions.IsActive(userProfile))
                .ToArray();
        }

        private static string Key(BaseDatabaseObject row) => row.GetType().FullName + "|" + row.databasePrimaryKey;

        internal static UserId Caller(UserId caller) => caller ?? throw new Refusal(HttpStatusCode.Forbidden, "The call carries no user id.");
    }

    public class ClassroomService
    {
        private readonly ServerData data;

        public ClassroomService(ServerData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The class with this join token, or null.
        /// </summary>
        public UiClassroom GetClassroom(string classroomToken, UserProfileData ignored)
        {
            return data.classes.FirstOrDefault(c => string.Equals(c.classroom.joinToken, classroomToken?.Trim(), StringComparison.OrdinalIgnoreCase))?.classroom;
        }

        /// <summary>
        /// A user is in one class at a time.
        /// </summary>
        public void JoinClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored)
        {
            var user = TeacherSupportService.Known(data, userId);
            var classroom = Find(classroomId);
            data.classes.ForEach(c => c.members.Remove(userId));
            classroom.members.Add(userId);
            user.classroom = classroomId;
            data.SaveClasses();
            data.SaveUsers();
        }

        public void LeaveClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored)
        {
            var user = TeacherSupportService.Known(data, userId);
            Find(classroomId).members.Remove(userId);
            user.classroom = null;
            data.SaveClasses();
            data.SaveUsers();
        }

        private ServerClassroom Find(ClassroomId classroomId)
        {
            return data.classes.Find(c => c.classroom.id == classroomId) ?? throw new Refusal(HttpStatusCode.NotFound, "No such class: " + classroomId);
        }
    }

    public class TeacherSupportService
    {
        private readonly ServerData data;

        public TeacherSupportService(ServerData data)
        {
            this.data = data;
        }

        public void SetChatId(ChatUserId studentId, ChatId chatWithTeacherId, ChatTopic chatTopic, UserId caller)
        {
            var user = Known(data, caller);
            user.chats.RemoveAll(c => c.studentId == studentId && c.topic == chatTopic);
            user.chats.Add(new ChatEntry {studentId = studentId, chatId = chatWithTeacherId, topic = chatTopic});
            data.SaveUsers();
        }

        /// <summary>
        /// Teacher support is unlocked by what the account bought in the web shop; there is no trial.
        /// </summary>
        public TeacherSupportSubscription GetUserSubscription(UserId caller)
        {
            return new TeacherSupportSubscription(Known(data, caller).teacherSupport ?? new List<TeacherSupportFeature>(), DateTime.MinValue);
        }

        internal static ServerUser Known(ServerData data, UserId userId)
        {
            return data.FindUser(SyncService.Caller(userId)) ?? throw new Refusal(HttpStatusCode.Forbidden, "Unknown user " + userId);
        }
    }

    /// <summary>
    /// The main server's notifications and reports; its practice is in PracticeService.cs.
    /// </summary>
    public partial class MainService
    {
        private readonly ServerData data;
        private readonly Content content;

        public MainService(ServerData data, Content content)
        {
            this.data = data;
            this.content = content;
        }

        /// <summary>
        /// The content's reminder texts for the profile's branding, company and user.
        /// </summary>
        public List<PushNotificationData> GetPushNotifications(UserProfileData ignore)
        {
            var lines = Encoding.UTF8.GetString(content.Read("Notifications.data") ?? new byte[0]).Split('\n').Where(l => l.Trim() != "");
            return lines.Select(l => Json.Deserialize<PushNotificationData>(l))
                .Where(n => (n.branding == null || n.branding == ignore.registrationData.publisherBranding)
                            && (n.company == null || n.company.Equals(ignore.company))
                            && (n.userId == null || n.userId.value == "" || n.userId == ignore.registrationData.userId))
                .ToList();
        }

        public void SendUserReport(string generalMessage, string userMessage, ExerciseSession exerciseSession, FeedbackApiResult feedbackResult, UserId caller)
        {
            data.Append("reports.txt", caller, new Dictionary<string, object>
            {
                {"generalMessage", generalMessage}, {"userMessage", userMessage}, {"exerciseSession", exerciseSession}, {"feedbackResult", feedbackResult}
            });
        }
    }
}
