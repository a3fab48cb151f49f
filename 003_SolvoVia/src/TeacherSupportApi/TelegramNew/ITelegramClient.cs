/*
 * Contract for a Telegram client built on Telegram.Net's MTProto types. It covers start-up and
 * authorization checks, phone sign-in, where SendCode returns AuthSentCode whose hash feeds SignIn
 * or SignUp, username and contact resolution, and messaging and chats. It also covers chunked file
 * download and upload. Incoming updates and connection changes arrive through the two events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telegram.Net.Core;
using Telegram.Net.Core.MTProto;

namespace SolvoVia.TeacherSupportApi.TelegramNew
{
    public interface ITelegramClient
    {
        UserSelfConstructor authenticatedUser { get; }

        event EventHandler<Updates> UpdateMessage;

        event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        bool IsUserAuthorized();

        Task<bool> Start();

        /// <summary>
        /// Declared directly rather than through IDisposable, so a using statement cannot take this
        /// interface.
        /// </summary>
        void Dispose();

        /// <summary>
        /// By default the code is delivered as a numeric code via Telegram.
        /// </summary>
        Task<AuthSentCode> SendCode(string phoneNumber, VerificationCodeDeliveryType tokenDestination = VerificationCodeDeliveryType.NumericCodeViaTelegram);

        Task<AuthAuthorizationConstructor> SignIn(string phoneNumber, string phoneCodeHash, string code);

        Task<AuthAuthorizationConstructor> SignUp(string phoneNumber, string phoneCodeHash, string code, string firstName, string lastName);

        Task<User> ResolveUsername(string username);

        Task<ContactsImportedContactsConstructor> ImportContactByPhoneNumber(string phoneNumber, string firstName, string lastName, bool replace = true);

        Task<SentMessage> SendMessage(InputPeer sendTo, string message);

        Task<SentMessage> SendMessageToForeignContact(int id, long accessHash, string message);

        Task<MessagesStatedMessage> SendMediaMessage(InputPeer inputPeer, InputMedia media);

        Task<List<int>> DeleteMessages(List<int> messageIdsToDelete);

        /// <summary>
        /// maxId defaults to -1.
        /// </summary>
        Task<MessagesMessages> GetHistoryForForeignContact(int userId, long accessHash, int offset, int limit, int maxId = -1);

        Task<MessagesStatedMessage> CreateChat(string title, List<InputUser> usersToInvite);

        Task<MessagesStatedMessage> LeaveChat(int chatId);

        /// <summary>
        /// Reads one chunk of a file at offset and limit, addressed by data-center id and input
        /// location; the overload below takes a FileLocationConstructor instead.
        /// </summary>
        Task<UploadFileConstructor> GetFile(int dcId, InputFileLocation inputFileLocation, int offset, int limit);

        Task<UploadFileConstructor> GetFile(FileLocationConstructor fileLocation, int offset, int limit);

        Task<InputFileConstructor> UploadFile(string name, Stream content);
    }
}
