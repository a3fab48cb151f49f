/*
 * Resolves push notifications into a schedule date, message text and active flag for the current
 * user. The list comes from the server through ReloadAll, or from the local file when that call
 * throws. Entries whose date resolves to zero are dropped, and a list fetched from the server is
 * written back to the file. GetAll keeps the result in a static cache until Reset clears it, and
 * filters it by IsActive on each call. GetDate is the core that GetMessage, IsActive and ReloadAll
 * all depend on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using JetBrains.Annotations;

namespace MobileBackend.UserData
{
    public class PushNotification : PushNotificationData
    {
        /// <summary>
        /// Works out the send time from the notification type. The stored date is used only for
        /// types not listed below.
        /// </summary>
        public async Task<DateTime> GetDate()
        {
            switch (type)
            {
                // A due date of today is pushed to tomorrow, so a reminder is never scheduled for
                // the day the cards fall due.
                case Type.HAVE_DUE_CARDS:
                    var date = await LearningItemProgress.GetNearestDueDate().ConfigureAwait(false);
                    if (date.Date == SystemDate.now.Date)
                        date = date.AddDays(1);

                    date += offset;

                    // Keeps only the day and takes the time of day from the user's preferred push
                    // time. Example: cards due today with an offset of one day give the day after
                    // tomorrow at that time.
                    return date.Date + UserProfile.Retrieve().pushNotificationTime.TimeOfDay;

                case Type.MESSAGE_INTRO:
                    return UserProfile.Retrieve().creationTime + offset;

                // Without a subscription expiration, the date is tick zero. ReloadAll filters that
                // out with IsZero, and IsActive also rejects it.
                case Type.SALES:
                    var subscriptionExpirationDate = UserProfile.Retrieve().GetPrimarySubscriptionExpiration();
                    if (subscriptionExpirationDate != null)
                        return subscriptionExpirationDate.Value + offset;

                    return new DateTime(0);

                default:
                    return this.date;
            }
        }

        public async Task<string> GetMessage()
        {
            string result = template;
            if (template.Contains("{$user_name}"))
                result = result.Replace("{$user_name}",
                                        UserProfile.Retrieve().registrationData.firstName);
            // The due count is taken at the notification's own send date, not at the current time,
            // so GetDate runs first.
            if (template.Contains("{$due_cards}"))
                result = result.Replace("{$due_cards}",
                                        (await ExerciseContent.Subject.GetDueCardsCount(await GetDate()
                                                                                            .ConfigureAwait(false))
                                        .ConfigureAwait(false))
                                        .ToString());

            return result;
        }

        [UsedImplicitly]
        public PushNotification()
        {
        }

        public PushNotification(PushNotificationData data) : base(data)
        {
        }

        public bool isStatic
        {
            get { return type == Type.MESSAGE || type == Type.MESSAGE_INTRO; }
        }

        /// <summary>
        /// A notification is active only if its computed date is still in the future. Due-card
        /// reminders also need user notifications to be enabled, and sales messages need a
        /// subscription expiration.
        /// </summary>
        public async Task<bool> IsActive()
        {
            if (type == Type.HAVE_DUE_CARDS && UserProfile.Retrieve().isUserNotificationDisabled)
                return false;

            if (type == Type.SALES)
            {
                if (UserProfile.Retrieve().GetPrimarySubscriptionExpiration() == null)
                    return false;
            }

            return await GetDate().ConfigureAwait(false) > SystemDate.now;
        }

        private const string fileName = "Notifications.data";

        /// <summary>
        /// Null means not loaded yet. It is set by GetAll and GetOnlyStatic and cleared by Reset.
        /// </summary>
        static System.Collections.Generic.List<PushNotification> notificationsCache;

        public static void Reset()
        {
            notificationsCache = null;
        }

        public static async Task<System.Collections.Generic.List<PushNotification>> GetAll(bool unfiltered = false)
        {
            if (notificationsCache == null)
                notificationsCache = await PushNotification.ReloadAll().ConfigureAwait(false);

            // Returns the cached list object itself, so changes to it by the caller change the
            // cache.
            if (unfiltered)
                return notificationsCache;

            var result = new System.Collections.Generic.List<PushNotification>();
            foreach (var notification in notificationsCache)
            {
                if (await notification.IsActive().ConfigureAwait(false))
                    result.Add(notification);
            }

            return result;
        }

        /// <summary>
        /// Always reloads first, so static messages reflect the latest server or file data. The
        /// active filter in GetAll then applies before the static filter.
        /// </summary>
        public static async Task<System.Collections.Generic.List<PushNotification>> GetOnlyStatic()
        {
            notificationsCache = await PushNotification.ReloadAll().ConfigureAwait(false);
            return (await PushNotification.GetAll().ConfigureAwait(false)).Where(n => n.isStatic).ToList();
        }

        /// <summary>
        /// Any exception from the server call is caught, and the list is then read from the local
        /// file.
        /// </summary>
        private static async Task<System.Collections.Generic.List<PushNotification>> ReloadAll()
        {
            System.Collections.Generic.List<PushNotificationData> allNotifications = null;
            bool loadFromLocalFile = false;

            try
            {
                allNotifications =
                    await IJallatiaServer.instance.GetPushNotifications(UserProfile.Retrieve()).ConfigureAwait(false);
            }
            catch (Exception)
            {
                loadFromLocalFile = true;
            }

            if (loadFromLocalFile)
                allNotifications = PushNotificationData.ReadFromFile();

            var result = new System.Collections.Generic.List<PushNotificationData>();
            // The zero-date filter runs on file data too, using the current profile. An entry can
            // therefore drop out, for example after a subscription has gone.
            foreach (var notificationData in allNotifications)
            {
                var model = new PushNotification(notificationData);
                if (!(await model.GetDate().ConfigureAwait(false)).IsZero())
                    result.Add(notificationData);
            }

            // Only server data is written back, so the file keeps the last filtered server list.
            if (!loadFromLocalFile)
                WriteToFile(result);

            return result.Select(n => new PushNotification(n)).ToList();
        }

        public static void WriteToFile(System.Collections.Generic.List<PushNotificationData> notifications)
        {
            try
            {
                // Writes one JSON object per line in create mode. A write failure is logged and
                // otherwise ignored.
                using (var w = Platform.GetTextResourceWriter((ResourceName)fileName, ResourceMode.Create))
                {
                    foreach (var n in notifications)
                        w.WriteLine(Json.Serialize(n));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot write user notifications to file: {0}", ex);
            }
        }
    }
}
