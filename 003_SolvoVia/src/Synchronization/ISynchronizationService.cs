/*
 * Declares the abstract synchronization service (object sync and user notifications) and exposes
 * the implementation for the current thread through a ThreadLocal.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Authentication;
using SolvoVia.UserData;

namespace SolvoVia.Synchronization
{
    public abstract class ISynchronizationService
    {
        public abstract Task<SyncResponse> Synchronize(ObjectRevision lastSeenRevision, List<BaseDatabaseObject> userObjects);
        public abstract Task<UserNotificationData[]> GetUserNotifications(UserProfileData userProfile, HashSet<NotificationId> shownNotificationIds);
        public abstract Task<AuthApiResult> CreateUserNotification(Synchronization.UserId userId, string title, string description);

        /// <summary>
        /// The getter is private, so outside code assigns the ThreadLocal but reads the service
        /// only through instance.
        /// </summary>
        public static ThreadLocal<ISynchronizationService> _instance { private get; set; }
        public static ISynchronizationService instance => _instance.Value;
    }
}
