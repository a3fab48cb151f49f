/*
 * Turns Telegram MTProto messages into a local Message model and updates a locally created message
 * once the server confirms it was sent. Incoming full or forwarded messages go through
 * FromReceivedMessage, which keeps only direct user-to-user messages that carry text or a picture.
 * Compact updates go through FromReceivedShortMessage. Outgoing messages are built with the public
 * constructor and later receive their server id and date through OnSent. Pictures are wrapped by
 * PictureInfo.Create, which yields null when the media is not a usable photo.
 */
using System;
using SolvoVia.Common;
using SolvoVia.Common.Utils;
using SolvoVia.TeacherSupportApi;
using JetBrains.Annotations;
using Convert = SolvoVia.Common.Utils.Convert;
using MTProto = Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
    public class Message
    {
        /// <summary>
        /// Strongly typed wrapper around the integer message id; the parameterless constructor is
        /// marked as used implicitly, so external code can create it without arguments.
        /// </summary>
        public class Id : HungarianBase<Id, int>
        {
            [UsedImplicitly]
            Id()
            {
            }

            public Id(int value_)
                : base(value_)
            {
            }
        }

        /// <summary>
        /// id and date stay writable because OnSent replaces them with the server's values, while
        /// the sender, text and picture stay readonly.
        /// </summary>
        public Id id;
        public DateTime date;
        public readonly ChatUserId fromId;
        /// <summary>
        /// Only the public constructor sets this; messages parsed from the server leave it null.
        /// </summary>
        internal readonly ImportedContact sendTo;
        public ChatUserId toId;
        public readonly bool sentByCurrentUser;

        [CanBeNull]
        public readonly string text;

        [CanBeNull]
        public readonly PictureInfo picture;

        /// <summary>
        /// Returns null rather than throwing for anything that should not appear in the chat: other
        /// constructors, messages whose peer is not a single user, empty messages and the start
        /// command.
        /// </summary>
        public static Message FromReceivedMessage(MTProto.Message abstractTelegramMessage)
        {
            Message result;
            switch (abstractTelegramMessage.constructor) {
                case MTProto.Constructor.message: {
                    var message = abstractTelegramMessage.Cast<MTProto.MessageConstructor>();
                    // Checking the peer type first is what makes the later cast of toId to
                    // PeerUserConstructor in the private constructors valid.
                    if (message.toId.constructor != MTProto.Constructor.peerUser)
                        return null;
                    result = new Message(message);
                    break;
                }
                case MTProto.Constructor.messageForwarded: {
                    var messageForwarded = abstractTelegramMessage.Cast<MTProto.MessageForwardedConstructor>();
                    if (messageForwarded.toId.constructor != MTProto.Constructor.peerUser)
                        return null;
                    result = new Message(messageForwarded);
                    break;
                }
                default:
                    return null;
            }

            // A message counts as empty only if it has neither text nor a picture, so a picture
            // with no caption is kept.
            if (String.IsNullOrEmpty(result.text) && result.picture == null)
                return null;

            // Exact, case-sensitive comparison: "/start" is dropped, but "/start now" or "/Start"
            // is kept.
            if (result.text == startCommandMessageText)
                return null;

            return result;
        }

        public override string ToString()
        {
            return $"[{date}: {fromId} -> {toId}] {text}{(picture != null ? "picture" : String.Empty)}";
        }

        /// <summary>
        /// Compact updates carry no media and no sent-by-me flag, so picture and sendTo are null
        /// and sentByCurrentUser is false.
        /// </summary>
        public static Message FromReceivedShortMessage(int id, int fromId, int toId, int unixDateSeconds, string text)
        {
            return new Message(new Id(id), new ChatUserId(fromId), null, new ChatUserId(toId),
                               Convert.FromUnixTimestamp(unixDateSeconds * 1000d), false, text, null);
        }

        Message(MTProto.MessageConstructor messageConstructor)
        {
            id = new Id(messageConstructor.id);
            date = ConvertDate(messageConstructor.date);
            fromId = new ChatUserId(messageConstructor.fromId);
            toId = new ChatUserId(messageConstructor.toId.Cast<MTProto.PeerUserConstructor>().userId);
            sentByCurrentUser = messageConstructor.sentByCurrentUser;
            text = messageConstructor.message;
            picture = PictureInfo.Create(messageConstructor.media);
        }

        Message(MTProto.MessageForwardedConstructor messageConstructor)
        {
            id = new Id(messageConstructor.id);
            date = ConvertDate(messageConstructor.date);
            fromId = new ChatUserId(messageConstructor.fromId);
            toId = new ChatUserId(messageConstructor.toId.Cast<MTProto.PeerUserConstructor>().userId);
            sentByCurrentUser = messageConstructor.sentByCurrentUser;
            text = messageConstructor.message;
            picture = PictureInfo.Create(messageConstructor.media);
        }

        /// <summary>
        /// Used for outgoing messages, which start with local values until OnSent copies in the
        /// server's id and date.
        /// </summary>
        public Message(Id id, ChatUserId fromId, ImportedContact sendTo, ChatUserId toId, DateTime date, bool sentByCurrentUser, string text, [CanBeNull] PictureInfo picture)
        {
            this.id = id;
            this.fromId = fromId;
            this.sendTo = sendTo;
            this.toId = toId;
            this.sentByCurrentUser = sentByCurrentUser;
            this.date = date;
            this.text = text;
            this.picture = picture;
        }

        /// <summary>
        /// Plain send confirmation: adopts the server-assigned id and timestamp and leaves text and
        /// picture as they are.
        /// </summary>
        public void OnSent(MTProto.SentMessageConstructor sentMessage)
        {
            this.id = new Id(sentMessage.id);
            this.date = ConvertDate(sentMessage.date);
        }

        /// <summary>
        /// Confirmation for a message sent with media: the server's copy is parsed like a received
        /// message, and its photo descriptor is copied into the local picture so later downloads
        /// can use the server-side sizes.
        /// </summary>
        public void OnSent(MTProto.MessagesStatedMessageConstructor statedMessage)
        {
            var messageFromServer = FromReceivedMessage(statedMessage.message);
            AlpDebug.Verify(picture != null);
            AlpDebug.Verify(messageFromServer.picture != null);

            this.id = messageFromServer.id;
            this.date = messageFromServer.date;
            AlpDebug.Verify(messageFromServer.picture != null);
            picture.photoConstructor = messageFromServer.picture.photoConstructor;
        }

        /// <summary>
        /// Telegram timestamps are whole seconds, while the helper is given milliseconds, so
        /// 1700000000 becomes 1700000000000.0 before conversion.
        /// </summary>
        static DateTime ConvertDate(int dateSeconds)
        {
            return Convert.FromUnixTimestamp(dateSeconds * 1000d);
        }

        /// <summary>
        /// Matched against incoming text in FromReceivedMessage.
        /// </summary>
        public static string startCommandMessageText = "/start";
    }
}
