/*
 * Converts abstract Telegram MTProto results into one concrete constructor type each, so callers
 * can read fields without checking subtypes. The "Link" and "Slice" variants are copied field by
 * field into a new base constructor. Any other input goes through an `as` cast, which yields null
 * for a null item or for a subtype not handled here.
 */
using Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
    public static class AbstractTypesConvertExtensions
    {
        public static MessagesStatedMessageConstructor FromAbstract(this MessagesStatedMessage abstractItem)
        {
            // The link variant carries the same payload as the plain one, so its fields map
            // directly onto the base constructor.
            if (abstractItem is MessagesStatedMessageLinkConstructor)
            {
                var cast = (MessagesStatedMessageLinkConstructor) abstractItem;
                return new MessagesStatedMessageConstructor(cast.message, cast.chats, cast.users, cast.pts, cast.seq);
            }
            return abstractItem as MessagesStatedMessageConstructor;
        }
        
        public static SentMessageConstructor FromAbstract(this SentMessage abstractItem)
        {
            if (abstractItem is SentMessageLinkConstructor)
            {
                var cast = (SentMessageLinkConstructor) abstractItem;
                return new SentMessageConstructor(cast.id, cast.date, cast.pts, cast.seq);
            }
            return abstractItem as SentMessageConstructor;
        }
        
        public static MessagesMessagesConstructor FromAbstract(this MessagesMessages abstractItem)
        {
            // Only messages, chats and users are carried over from a slice; anything else it holds
            // is dropped.
            if (abstractItem is MessagesMessagesSliceConstructor)
            {
                var cast = (MessagesMessagesSliceConstructor) abstractItem;
                return new MessagesMessagesConstructor(cast.messages, cast.chats, cast.users);
            }
            return abstractItem as MessagesMessagesConstructor;
        }
    }
}
