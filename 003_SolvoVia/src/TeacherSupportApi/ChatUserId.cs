/*
 * Integer-typed identifier of a chat user.
 */
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.TeacherSupportApi
{
    public class ChatUserId : HungarianBase<ChatUserId, int>
    {
        [UsedImplicitly]
        private ChatUserId() { }

        public ChatUserId(int value_) : base(value_) { } 
    }
}
