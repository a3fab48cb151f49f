// Stand-in for Telegram.Net.Core (MTProto client library), which no package registry serves: the types and members the project calls, as plain data.
using System.Collections.Generic;

namespace Telegram.Net.Core.MTProto
{
    /// <summary>
    /// Names the concrete form of a TLObject, so callers can switch on it.
    /// </summary>
    public enum Constructor
    {
        updates,
        updatesCombined,
        updatesTooLong,
        updateShort,
        updateShortMessage,
        updateShortChatMessage,
        updateNewMessage,
        updateDeleteMessages,
        userSelf,
        userRequest,
        userContact,
        userForeign,
        message,
        messageForwarded,
        messageService,
        messageMediaPhoto,
        photo,
        photoSize,
        fileLocation,
        peerUser,
        peerChat,
        sentMessage,
        sentMessageLink,
        messagesStatedMessage,
        messagesStatedMessageLink,
        messagesMessages,
        messagesMessagesSlice,
        inputPeerForeign,
        inputUserContact,
        inputUserForeign,
        inputMediaUploadedPhoto,
        inputFile,
        uploadFile,
        authSentCode,
        authAuthorization,
        contactsImportedContacts,
        chat,
        inputFileLocation,
        messageMediaEmpty,
    }

    public abstract class TLObject
    {
        public abstract Constructor constructor { get; }

        /// <summary>
        /// Throws InvalidCastException when this object is not a T.
        /// </summary>
        public T Cast<T>()
            where T : TLObject
        {
            return (T) this;
        }

        /// <summary>
        /// Null when this object is not a T.
        /// </summary>
        public T As<T>()
            where T : TLObject
        {
            return this as T;
        }
    }

    #region Updates

    public abstract class Updates : TLObject
    {
    }

    public class UpdatesConstructor : Updates
    {
        public override Constructor constructor => Constructor.updates;

        public List<Update> updates;
    }

    public class UpdatesCombinedConstructor : Updates
    {
        public override Constructor constructor => Constructor.updatesCombined;

        public List<Update> updates;
    }

    public class UpdateShortConstructor : Updates
    {
        public override Constructor constructor => Constructor.updateShort;

        public Update update;
    }

    public class UpdateShortMessageConstructor : Updates
    {
        public override Constructor constructor => Constructor.updateShortMessage;

        public int id;
        public int fromId;
        public string message;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
    }

    public abstract class Update : TLObject
    {
    }

    public class UpdateNewMessageConstructor : Update
    {
        public override Constructor constructor => Constructor.updateNewMessage;

        public Message message;
    }

    public class UpdateDeleteMessagesConstructor : Update
    {
        public override Constructor constructor => Constructor.updateDeleteMessages;

        /// <summary>
        /// Ids of the deleted messages.
        /// </summary>
        public List<int> messages;
    }

    #endregion

    #region Users and chats

    public abstract class User : TLObject
    {
    }

    public class UserSelfConstructor : User
    {
        public override Constructor constructor => Constructor.userSelf;

        public int id;
        public string phone;
    }

    public class UserRequestConstructor : User
    {
        public override Constructor constructor => Constructor.userRequest;

        public int id;
        public long accessHash;
    }

    public class UserContactConstructor : User
    {
        public override Constructor constructor => Constructor.userContact;

        public int id;
        public long accessHash;
    }

    public class UserForeignConstructor : User
    {
        public override Constructor constructor => Constructor.userForeign;

        public int id;
        public long accessHash;
    }

    public abstract class Chat : TLObject
    {
    }

    public class ChatConstructor : Chat
    {
        public override Constructor constructor => Constructor.chat;

        public int id;
        public string title;
        public int participantsCount;
    }

    public abstract class Peer : TLObject
    {
    }

    public class PeerUserConstructor : Peer
    {
        public override Constructor constructor => Constructor.peerUser;

        public int userId;
    }

    public class PeerChatConstructor : Peer
    {
        public override Constructor constructor => Constructor.peerChat;

        public int chatId;
    }

    #endregion

    #region Messages

    public abstract class Message : TLObject
    {
    }

    public class MessageConstructor : Message
    {
        public override Constructor constructor => Constructor.message;

        public int id;
        public int fromId;
        public Peer toId;
        public bool sentByCurrentUser;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
        public string message;
        public MessageMedia media;
    }

    public class MessageForwardedConstructor : Message
    {
        public override Constructor constructor => Constructor.messageForwarded;

        public int id;
        public int fromId;
        public Peer toId;
        public bool sentByCurrentUser;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
        public string message;
        public MessageMedia media;
    }

    public class MessageServiceConstructor : Message
    {
        public override Constructor constructor => Constructor.messageService;

        public int id;
        public int fromId;
        public Peer toId;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
    }

    public abstract class MessageMedia : TLObject
    {
    }

    public class MessageMediaEmptyConstructor : MessageMedia
    {
        public override Constructor constructor => Constructor.messageMediaEmpty;
    }

    public class MessageMediaPhotoConstructor : MessageMedia
    {
        public override Constructor constructor => Constructor.messageMediaPhoto;

        public Photo photo;
    }

    public abstract class Photo : TLObject
    {
    }

    public class PhotoConstructor : Photo
    {
        public override Constructor constructor => Constructor.photo;

        public long id;
        public List<PhotoSize> sizes;
    }

    public abstract class PhotoSize : TLObject
    {
    }

    public class PhotoSizeConstructor : PhotoSize
    {
        public override Constructor constructor => Constructor.photoSize;

        public FileLocation location;
        public int w;
        public int h;
        /// <summary>
        /// File size in bytes.
        /// </summary>
        public int size;
    }

    public abstract class FileLocation : TLObject
    {
    }

    public class FileLocationConstructor : FileLocation
    {
        public override Constructor constructor => Constructor.fileLocation;

        public int dcId;
        public long volumeId;
        public int localId;
        public long secret;
    }

    #endregion

    #region Results of requests

    public abstract class SentMessage : TLObject
    {
    }

    public class SentMessageConstructor : SentMessage
    {
        public override Constructor constructor => Constructor.sentMessage;

        public int id;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
        public int pts;
        public int seq;

        public SentMessageConstructor(int id, int date, int pts, int seq)
        {
            this.id = id;
            this.date = date;
            this.pts = pts;
            this.seq = seq;
        }
    }

    public class SentMessageLinkConstructor : SentMessage
    {
        public override Constructor constructor => Constructor.sentMessageLink;

        public int id;
        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public int date;
        public int pts;
        public int seq;
    }

    public abstract class MessagesStatedMessage : TLObject
    {
    }

    public class MessagesStatedMessageConstructor : MessagesStatedMessage
    {
        public override Constructor constructor => Constructor.messagesStatedMessage;

        public Message message;
        public List<Chat> chats;
        public List<User> users;
        public int pts;
        public int seq;

        public MessagesStatedMessageConstructor(Message message, List<Chat> chats, List<User> users, int pts, int seq)
        {
            this.message = message;
            this.chats = chats;
            this.users = users;
            this.pts = pts;
            this.seq = seq;
        }
    }

    public class MessagesStatedMessageLinkConstructor : MessagesStatedMessage
    {
        public override Constructor constructor => Constructor.messagesStatedMessageLink;

        public Message message;
        public List<Chat> chats;
        public List<User> users;
        public int pts;
        public int seq;
    }

    public abstract class MessagesMessages : TLObject
    {
    }

    public class MessagesMessagesConstructor : MessagesMessages
    {
        public override Constructor constructor => Constructor.messagesMessages;

        public List<Message> messages;
        public List<Chat> chats;
        public List<User> users;

        public MessagesMessagesConstructor(List<Message> messages, List<Chat> chats, List<User> users)
        {
            this.messages = messages;
            this.chats = chats;
            this.users = users;
        }
    }

    public class MessagesMessagesSliceConstructor : MessagesMessages
    {
        public override Constructor constructor => Constructor.messagesMessagesSlice;

        public List<Message> messages;
        public List<Chat> chats;
        public List<User> users;
    }

    /// <summary>
    /// The answer to a request for a verification code.
    /// </summary>
    public class AuthSentCode : TLObject
    {
        public override Constructor constructor => Constructor.authSentCode;

        public bool phoneRegistered;
        public string phoneCodeHash;
    }

    public class AuthAuthorizationConstructor : TLObject
    {
        public override Constructor constructor => Constructor.authAuthorization;

        public User user;
    }

    public class ContactsImportedContactsConstructor : TLObject
    {
        public override Constructor constructor => Constructor.contactsImportedContacts;

        public List<User> users;
    }

    public class UploadFileConstructor : TLObject
    {
        public override Constructor constructor => Constructor.uploadFile;

        public byte[] bytes;
    }

    #endregion

    #region Inputs

    public abstract class InputPeer : TLObject
    {
    }

    public class InputPeerForeignConstructor : InputPeer
    {
        public override Constructor constructor => Constructor.inputPeerForeign;

        public int userId;
        public long accessHash;

        public InputPeerForeignConstructor(int userId, long accessHash)
        {
            this.userId = userId;
            this.accessHash = accessHash;
        }
    }

    public abstract class InputUser : TLObject
    {
    }

    public class InputUserContactConstructor : InputUser
    {
        public override Constructor constructor => Constructor.inputUserContact;

        public int userId;

        public InputUserContactConstructor(int userId)
        {
            this.userId = userId;
        }
    }

    public class InputUserForeignConstructor : InputUser
    {
        public override Constructor constructor => Constructor.inputUserForeign;

        public int userId;
        public long accessHash;

        public InputUserForeignConstructor(int userId, long accessHash)
        {
            this.userId = userId;
            this.accessHash = accessHash;
        }
    }

    public abstract class InputMedia : TLObject
    {
    }

    public class InputMediaUploadedPhotoConstructor : InputMedia
    {
        public override Constructor constructor => Constructor.inputMediaUploadedPhoto;

        public InputFile file;

        public InputMediaUploadedPhotoConstructor(InputFile file)
        {
            this.file = file;
        }
    }

    public abstract class InputFile : TLObject
    {
    }

    public class InputFileConstructor : InputFile
    {
        public override Constructor constructor => Constructor.inputFile;

        public long id;
        public int parts;
        public string name;
        public string md5Checksum;
    }

    public abstract class InputFileLocation : TLObject
    {
    }

    public class InputFileLocationConstructor : InputFileLocation
    {
        public override Constructor constructor => Constructor.inputFileLocation;

        public long volumeId;
        public int localId;
        public long secret;

        public InputFileLocationConstructor(long volumeId, int localId, long secret)
        {
            this.volumeId = volumeId;
            this.localId = localId;
            this.secret = secret;
        }
    }

    #endregion
}
