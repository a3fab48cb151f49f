/*
 * Declares the abstract teacher support service (chat binding, subscription lookup, bot test) and
 * holds the per-thread implementation in a ThreadLocal.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SolvoVia.TeacherSupportApi
{
    public abstract class ITeacherSupportService
    {
        public static ThreadLocal<ITeacherSupportService> _instance;
        public static ITeacherSupportService instance => _instance.Value;

        public abstract Task SetChatId(ChatUserId studentId, ChatId chatWithTeacherId, ChatTopic chatTopic);
        public abstract Task<TeacherSupportSubscription> GetUserSubscription();
        public abstract Task TestBot(ChatTopic chatTopic);
    }
}
