/*
 * Connects one conversation with a bot contact to an `ITelegramClient`. The constructor subscribes
 * to the client's update and connection events. It then turns raw update containers into
 * individual `Message` objects, keeps those sent to or from the bot, and passes them out through
 * the public Action fields. Outgoing messages are built by the `CreateNew*` methods. `SendMessage`
 * first registers the chat with the teacher support service, then sends the text or uploads the
 * picture and calls `OnSent` with the result. `LoadHistory` fetches past messages with the
 * configured limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using SolvoVia.Common;
using SolvoVia.TeacherSupportApi;
using SolvoVia.TeacherSupportApi.TelegramNew;
using Telegram.Net.Core;
using Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
    public class Chat
    {
        /// <summary>
        /// Read on every use, so the client must be authenticated before any message is created,
        /// sent or received as a short message; a null `authenticatedUser` would fail at `.id`
        /// after the check.
        /// </summary>
        private ChatUserId currentUserId
        {
            get
            {
                AlpDebug.Verify(clientImpl.authenticatedUser != null, null);
                return new ChatUserId(clientImpl.authenticatedUser.id);
            }
        }

        private readonly ITelegramClient clientImpl;
        private readonly ChatTopic chatTopic;
        private readonly ImportedContact botUser;
        private readonly ChatId chatWithBotAndTeacherId;

        public Action<Message> newMessageEvent;
        public Action<Message> messageChangedEvent;
        public Action<Message.Id> messageDeletedEvent;
        public Action<Boolean> connectionStateEvent;

        /// <summary>
        /// Starts as true, so a first report of "connected" raises no event, while a first report
        /// of "disconnected" does.
        /// </summary>
        private bool isConnected = true;

        public Chat(ImportedContact botUser, ITelegramClient clientImpl, ChatId chatWithBotAndTeacherId,
            ChatTopic chatTopic)
        {
            this.botUser = botUser;
            this.clientImpl = clientImpl;
            this.chatWithBotAndTeacherId = chatWithBotAndTeacherId;
            this.chatTopic = chatTopic;

            // The client's events now reference this instance, so updates for every chat on the
            // same client arrive here and are filtered by `IsMessageFromThisChat`.
            clientImpl.UpdateMessage += ClientImplUpdateMessage;
            clientImpl.ConnectionStateChanged += ClientImplConnectionStateChanged;

            Logger.Info($"Initialized chat instance: {chatTopic}");
        }

        public async Task<List<Message>> LoadHistory()
        {
            var limit = ChatClient.config.defaultChatHistoryLimit;

            // The request is made with the bot's id and access hash, so only that contact's
            // history is fetched.
            var result = await clientImpl
                .GetHistoryForForeignContact(botUser.chatUserId.value, botUser.accessHash, 0, limit, -1)
                .ConfigureAwait(false);

            // `FromAbstract` flattens a slice result into the plain type; `FromReceivedMessage`
            // can return null for entries it cannot map, and those are filtered out.
            var loadedMessages = result.FromAbstract().messages.Select(Message.FromReceivedMessage)
                .Where(m => m != null)
                .ToList();
            Logger.Info($"Loaded history for chat {chatTopic}: {loadedMessages.Count} messages");
            return loadedMessages;
        }

        public Message CreateNewTextMessage(string messageText)
        {
            // The id is null because the message has not been sent yet; `OnSent` receives the
            // server result once sending completes.
            var message = new Message(id: null, fromId: currentUserId, sendTo: botUser,
                toId: botUser.chatUserId, date: SystemDate.now, sentByCurrentUser: true, text: messageText, picture: null);
            Logger.Info($"New: {message}");
            return message;
        }

        public Message CreateNewPictureMessage(byte[] pictureBytes)
        {
            var picture = PictureInfo.Create(pictureBytes);
            var message = new Message(id: null, fromId: currentUserId, sendTo: botUser,
                toId: botUser.chatUserId, date: SystemDate.now, sentByCurrentUser: true, text: null, picture: picture);
            Logger.Info($"New: {message}");
            return message;
        }

        public async Task SendMessage(Message message)
        {
            // This runs before any Telegram call, so if registering the chat fails, the message is
            // never sent.
            await ITeacherSupportService.instance.SetChatId(currentUserId, chatWithBotAndTeacherId, chatTopic)
                .ConfigureAwait(false);

            // A non-null text decides the path, and the check expects exactly one of text and
            // picture to be set.
            if (message.text != null)
            {
                AlpDebug.Verify(message.picture == null, null);
                await SendAsTextMessage(message).ConfigureAwait(false);
            }
            else
            {
                AlpDebug.Verify(message.picture != null, null);
                await SendAsPictureMessage(message).ConfigureAwait(false);
            }

            Logger.Info($"Completed: {message}");
        }

        public async Task DeleteMessage(Message message)
        {
            // The message must already carry an id; messages from `CreateNew*` start with a null
            // id. The check expects exactly that one id back.
            var ids = await clientImpl.DeleteMessages(new List<int> { message.id.value }).ConfigureAwait(false);
            AlpDebug.Verify(ids.Count == 1 && ids[0] == message.id.value, null);
        }

        private async Task SendAsTextMessage(Message message)
        {
            Logger.Info($"Sending to bot in telegram: {message}");

            var peer = new InputPeerForeignConstructor(message.sendTo.chatUserId.value, message.sendTo.accessHash);

            var resultAbstract = await clientImpl.SendMessage(peer, message.text).ConfigureAwait(false);

            var result = resultAbstract.FromAbstract();
            message.OnSent(result);
        }

        private async Task SendAsPictureMessage(Message message)
        {
            AlpDebug.Verify(message.picture != null && message.picture.originalPictureBytes != null, null);

            Logger.Info($"Sending to bot in telegram: {message}");

            // The stream wraps the original bytes, and the upload always uses the name "photo.jpg"
            // whatever the actual image format is.
            var fileStream = new MemoryStream(message.picture?.originalPictureBytes);

            var uploadedFile = await clientImpl.UploadFile("photo.jpg", fileStream).ConfigureAwait(false);

            var peer = new InputPeerForeignConstructor(message.sendTo.chatUserId.value, message.sendTo.accessHash);

            var media = new InputMediaUploadedPhotoConstructor(uploadedFile);

            var resultAbstract = await clientImpl.SendMediaMessage(peer, media).ConfigureAwait(false);

            var result = resultAbstract.FromAbstract();
            message.OnSent(result);
        }

        private void ClientImplUpdateMessage(object sender, Updates e)
        {
            // Container shapes are unpacked into single updates. `updatesTooLong` and
            // `updateShortChatMessage` are ignored on purpose, and any other constructor trips the
            // debug check.
            switch (e.constructor)
            {
                case Constructor.updateShortMessage:
                    HandleUpdateShortMessage(e as UpdateShortMessageConstructor);
                    break;
                case Constructor.updateShort:
                    HandleUpdateShort(e as UpdateShortConstructor);
                    break;
                case Constructor.updatesCombined:
                    HandleUpdatesCombined(e as UpdatesCombinedConstructor);
                    break;
                case Constructor.updates:
                    HandleUpdates(e as UpdatesConstructor);
                    break;
                case Constructor.updatesTooLong:
                    break;
                case Constructor.updateShortChatMessage:
                    break;
                default:
                    AlpDebug.Verify(false, null);
                    break;
            }
        }

        private void ClientImplConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Only a change of state raises an event. Repeated reports of the same state are
            // absorbed here.
            var wasConnected = isConnected;
            isConnected = e.isConnected;
            if (wasConnected != e.isConnected)
            {
                OnConnectionState(e.isConnected);
            }
        }

        private void HandleUpdateShortMessage(UpdateShortMessageConstructor update)
        {
            // Short messages carry only the sender, so the recipient is set to the current user. A
            // message from the bot then passes `IsMessageFromThisChat` through its `fromId`.
            var message = Message.FromReceivedShortMessage(
                id: update.id,
                fromId: update.fromId,
                toId: currentUserId.value,
                unixDateSeconds: update.date,
                text: update.message);
            OnNewMessage(message);
        }

        private void HandleUpdateShort(UpdateShortConstructor update)
        {
            ProcessUpdate(update.update);
        }

        private void HandleUpdatesCombined(UpdatesCombinedConstructor update)
        {
            foreach (var updateItem in update.updates)
            {
                ProcessUpdate(updateItem);
            }
        }

        private void HandleUpdates(UpdatesConstructor update)
        {
            foreach (var updateItem in update.updates)
            {
                ProcessUpdate(updateItem);
            }
        }

        private void ProcessUpdate(Update update)
        {
            // Only new messages and deletions are handled; every other update kind is dropped
            // without notice.
            switch (update.constructor)
            {
                case Constructor.updateNewMessage:
                    HandleUpdateNewMessage(update as UpdateNewMessageConstructor);
                    break;
                case Constructor.updateDeleteMessages:
                    HandleDeletedMessages(update as UpdateDeleteMessagesConstructor);
                    break;
            }
        }

        private void HandleUpdateNewMessage(UpdateNewMessageConstructor update)
        {
            OnNewMessage(Message.FromReceivedMessage(update.message));
        }

        private void HandleDeletedMessages(UpdateDeleteMessagesConstructor update)
        {
            // Deleted ids are not checked against this chat; each id is forwarded as is.
            foreach (var messageId in update.messages)
            {
                OnMessageDeleted(new Message.Id(messageId));
            }
        }

        private bool IsMessageFromThisChat(Message e)
        {
            // Matches when either end is the bot. For example, with bot id 42, a message from 42
            // to the current user passes, and so does one from the current user to 42. A message
            // between two other users fails.
            return e.fromId.value == botUser.chatUserId.value || e.toId.value == botUser.chatUserId.value;
        }

        private void OnNewMessage([CanBeNull] Message e)
        {
            // Updates that `Message.FromReceivedMessage` cannot map arrive as null and are dropped
            // here.
            if (e == null)
            {
                return;
            }

            if (IsMessageFromThisChat(e))
            {
                Logger.Info($"OnNewMessage: {e}");
                // With no subscriber assigned, the message is logged and then discarded.
                newMessageEvent?.Invoke(e);
            }
            else
            {
                Logger.Info($"Ignoring message from different chat bot: {e.text}");
            }
        }

        private void OnMessageChanged([CanBeNull] Message e)
        {
            if (e == null)
            {
                return;
            }

            if (IsMessageFromThisChat(e))
            {
                Logger.Info($"OnMessageChanged: {e}");
                messageChangedEvent?.Invoke(e);
            }
            else
            {
                Logger.Info($"Ignoring message from different chat bot: {e.text}");
            }
        }

        private void OnMessageDeleted(Message.Id e)
        {
            Logger.Info($"OnMessageDeleted: {e}");
            messageDeletedEvent?.Invoke(e);
        }

        private void OnConnectionState(bool e)
        {
            connectionStateEvent?.Invoke(e);
        }
    }
}
