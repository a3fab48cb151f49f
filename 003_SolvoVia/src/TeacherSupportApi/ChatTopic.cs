/*
 * String-typed chat topic whose equality and hash code depend only on the text.
 */
using SolvoVia.Common;

namespace SolvoVia.TeacherSupportApi
{
    public class ChatTopic : StringHungarianBase<ChatTopic>
    {
        public ChatTopic(string value_) : base(value_)
        {
        }

        public override bool Equals(object other)
        {
            // Any StringHungarianBase<ChatTopic> with the same text counts as equal, and
            // GetHashCode hashes the same text, so topics work as dictionary keys.
            var otherValue = other as StringHungarianBase<ChatTopic>;
            if(otherValue != null)
            {
                return value.Equals(otherValue.value);
            }
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
