/*
 * Implements the teacher support service by forwarding each method to an RpcClient, using the
 * method name as a string and the arguments as an object array.
 */
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Web;

namespace SolvoVia.TeacherSupportApi
{
    public class TeacherSupportServiceClient : ITeacherSupportService
    {
        readonly RpcClient rpcClient;

        public TeacherSupportServiceClient(string serverAddress)
        {
            // The strings passed to Invoke below must match method names on
            // ITeacherSupportService, the type this client is bound to.
            rpcClient = new RpcClient(serverAddress, typeof(ITeacherSupportService), null, true);
        }
        
        public override async Task SetChatId(ChatUserId studentId, ChatId chatWithTeacherId, ChatTopic chatTopic) => await rpcClient.Invoke("SetChatId", new object[] { studentId, chatWithTeacherId, chatTopic }).ConfigureAwait(false);
        /// <summary>
        /// GetUserSubscription takes no parameters, so an empty argument array is sent.
        /// </summary>
        public override async Task<TeacherSupportSubscription> GetUserSubscription() => (TeacherSupportSubscription)await rpcClient.Invoke("GetUserSubscription", new object[0]).ConfigureAwait(false);
        public override async Task TestBot(ChatTopic chatTopic) => await rpcClient.Invoke("TestBot", new object[] { chatTopic }).ConfigureAwait(false);
    }
}
