/*
 * Client-side IClassroomStudentService that forwards each of its three operations by name and
 * arguments to a server through RpcClient, awaiting without the captured context.
 */
using SolvoVia.ClassroomApi;
using SolvoVia.Common;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using System;
using System.Threading.Tasks;

namespace SolvoVia.Web
{
    public class ClassroomStudentServiceClient : IClassroomStudentService
    {
        private readonly RpcClient rpcClient;

        public ClassroomStudentServiceClient(string serverAddress)
        {
            // Typed against the abstract service class, whose method names the strings below must
            // match.
            rpcClient = new RpcClient(serverAddress, typeof(IClassroomStudentService));
        }

        public override async Task<UiClassroom> GetClassroom(string classroomToken, UserProfileData ignored)
        {
            return (UiClassroom)await rpcClient.Invoke("GetClassroom", classroomToken, ignored).ConfigureAwait(false);
        }

        /// <summary>
        /// The reply is awaited but discarded, so the Task completes when the remote call does and
        /// carries no result.
        /// </summary>
        public override async Task JoinClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored)
        {
            await rpcClient.Invoke("JoinClassroom", classroomId, userId, ignored).ConfigureAwait(false);
        }

        public override async Task LeaveClassroom(ClassroomId classroomId, UserId userId, UserProfileData ignored)
        {
            await rpcClient.Invoke("LeaveClassroom", classroomId, userId, ignored).ConfigureAwait(false);
        }
    }
}
