/*
 * Integer-typed identifier of a chat.
 */
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.TeacherSupportApi
{
    public class ChatId : HungarianBase<ChatId, int>
    {
        [UsedImplicitly]
        private ChatId() { }

        public ChatId(int value_) : base(value_) { } 
    }
}
