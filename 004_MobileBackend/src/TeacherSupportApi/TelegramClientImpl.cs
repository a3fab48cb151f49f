using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SolvoVia.TeacherSupportApi.TelegramNew;
using Telegram.Net.Core;
using Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
    /// <summary>
    /// The app's Telegram client: hands each call to the library's client, set up with the branding's
    /// API id and hash and the messaging service address of the settings. The library's session is kept
    /// in the TelegramChatSession row, so a signed-in phone stays signed in until the user logs out.
    /// </summary>
    public class TelegramClientImpl : ITelegramClient
    {
        private readonly TelegramClient client;
        private readonly SessionStore sessionStore = new SessionStore();

        public TelegramClientImpl(string serverAddress)
        {
            var config = ChatClient.config;
            client = new TelegramClient(sessionStore, config.telegramApiId, config.telegramApiHash, serverAddress);
        }

        public UserSelfConstructor authenticatedUser => client.authenticatedUser;

        public event EventHandler<Updates> UpdateMessage
        {
            add { client.UpdateMessage += value; }
            remove { client.UpdateMessage -= value; }
        }

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged
        {
            add { client.ConnectionStateChanged += value; }
            remove { client.ConnectionStateChanged -= value; }
        }

        public bool IsUserAuthorized() => client.IsUserAuthorized();

        /// <summary>
        /// The session row is read first; it is missing after a fresh start and after a logout.
        /// </summary>
        public async Task<bool> Start()
        {
            if (TelegramChatSession.instance == null)
                await TelegramChatSession.Initialize().ConfigureAwait(false);
            sessionStore.row = TelegramChatSession.instance;
            return await client.Start().ConfigureAwait(false);
        }

        public void Dispose() => client.Dispose();

        public Task<AuthSentCode> SendCode(string phoneNumber, VerificationCodeDeliveryType tokenDestination = VerificationCodeDeliveryType.NumericCodeViaTelegram) =>
            client.SendCode(phoneNumber, tokenDestination);

        public Task<AuthAuthorizationConstructor> SignIn(string phoneNumber, string phoneCodeHash, string code) =>
            client.SignIn(phoneNumber, phoneCodeHash, code);

        public Task<AuthAuthorizationConstructor> SignUp(string phoneNumber, string phoneCodeHash, string code, string firstName, string lastName) =>
            client.SignUp(phoneNumber, phoneCodeHash, code, firstName, lastName);

        public Task<User> ResolveUsername(string username) => client.ResolveUsername(username);

        public Task<ContactsImportedContactsConstructor> ImportContactByPhoneNumber(string phoneNumber, string firstName, string lastName, bool replace = true) =>
            client.ImportContactByPhoneNumber(phoneNumber, firstName, lastName, replace);

        public Task<SentMessage> SendMessage(InputPeer sendTo, string message) => client.SendMessage(sendTo, message);

        public Task<SentMessage> SendMessageToForeignContact(int id, long accessHash, string message) =>
            client.SendMessageToForeignContact(id, accessHash, message);

        public Task<MessagesStatedMessage> SendMediaMessage(InputPeer inputPeer, InputMedia media) => client.SendMediaMessage(inputPeer, media);

        public Task<List<int>> DeleteMessages(List<int> messageIdsToDelete) => client.DeleteMessages(messageIdsToDelete);

        public Task<MessagesMessages> GetHistoryForForeignContact(int userId, long accessHash, int offset, int limit, int maxId = -1) =>
            client.GetHistoryForForeignContact(userId, accessHash, offset, limit, maxId);

        public Task<MessagesStatedMessage> CreateChat(string title, List<InputUser> usersToInvite) => client.CreateChat(title, usersToInvite);

        public Task<MessagesStatedMessage> LeaveChat(int chatId) => client.LeaveChat(chatId);

        public Task<UploadFileConstructor> GetFile(int dcId, InputFileLocation inputFileLocation, int offset, int limit) =>
            client.GetFile(dcId, inputFileLocation, offset, limit);

        public Task<UploadFileConstructor> GetFile(FileLocationConstructor fileLocation, int offset, int limit) => client.GetFile(fileLocation, offset, limit);

        public Task<InputFileConstructor> UploadFile(string name, Stream content) => client.UploadFile(name, content);

        /// <summary>
        /// Holds on to the row read at the start, so a client stopped by a logout can't write into the
        /// next user's row.
        /// </summary>
        private class SessionStore : ISessionStore
        {
            public TelegramChatSession row;

            public string Load() => row.session as string;

            public void Save(string session)
            {
                row.session = session;
                row.Store();
            }
        }
    }
}
