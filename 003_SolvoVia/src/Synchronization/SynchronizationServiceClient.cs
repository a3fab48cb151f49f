/*
 * Implements the synchronization service by forwarding each abstract method to an RpcClient. Each
 * call passes the method name as a string and the arguments as an object array, then casts the
 * returned object to the declared type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvoVia.Authentication;
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.Web;

namespace SolvoVia.Synchronization
{
    public class SynchronizationServiceClient : ISynchronizationService
    {
        readonly RpcClient rpcClient;

        public SynchronizationServiceClient(string serverAddress)
        {
            // The RpcClient is bound to ISynchronizationService, so the strings passed to Invoke
            // below must match that type's method names exactly.
            rpcClient = new RpcClient(serverAddress, typeof(ISynchronizationService), null, true);
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the RPC layer returns an object of
        /// another type.
        /// </summary>
        public override async Task<SyncResponse> Synchronize(ObjectRevision lastSeenRevision, List<BaseDatabaseObject> data) => (SyncResponse)await rpcClient.Invoke("Synchronize", new object[] { lastSeenRevision, data }).ConfigureAwait(false);
        public override async Task<UserNotificationData[]> GetUserNotifications(UserProfileData userProfile, HashSet<NotificationId> shownNotificationIds) => (UserNotificationData[])await rpcClient.Invoke("GetUserNotifications", new object[] { userProfile, shownNotificationIds }).ConfigureAwait(false);
        public override async Task<AuthApiResult> CreateUserNotification(UserId userId, string title, string description) => (AuthApiResult)await rpcClient.Invoke("CreateUserNotification", new object[] { userId, title, description }).ConfigureAwait(false);
    }
}
