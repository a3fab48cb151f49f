/*
 * Tests of the app's chat against the messaging service, using TestChat's helpers. SignedIn starts
 * both servers on first use, registers an app account and signs the chat in with the fixed phone.
 * Code and Log read the messaging service's log, and the Cleanup class fixture stops everything at
 * the end. Each test drives ChatClient or Chat, and plays the teacher with messaging.Execute
 * commands such as reply and photo. It waits for the results through NextReceived, with Within's
 * ten-second limit. The phone test logs out at its end, so a later SignedIn signs in again.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.TeacherSupportApi;
using MobileBackend.UserData;
using Server;
using SolvoVia.Common;
using Telegram.Net.Core;
using Telegram.Net.Core.MTProto;
using Xunit;
using static Chat.Tests.TestChat;
using Message = MobileBackend.TeacherSupportApi.Message;

namespace Chat.Tests
{
    /// <summary>
    /// The chat with a teacher through the app's ChatClient and Chat, over the app's Telegram client, against
    /// the messaging service.
    /// </summary>
    public class ChatTests : IClassFixture<TestChat.Cleanup>
    {
        /// <summary>
        /// Builds size bytes that start with a fixed 16-byte prefix, then width and height as
        /// big-endian integers at offsets 16 and 20; the remaining bytes are random.
        /// </summary>
        private static byte[] Png(int width, int height, int size)
        {
            var bytes = new byte[size];
            // Seeding with size makes the bytes repeatable: the same size always gives the same
            // content.
            new Random(size).NextBytes(bytes);
            new byte[] {0x89, (byte) 'P', (byte) 'N', (byte) 'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte) 'I', (byte) 'H', (byte) 'D', (byte) 'R'}.CopyTo(bytes, 0);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(16), width);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(20), height);
            return bytes;
        }

        /// <summary>
        /// The next message the chat receives from the teacher's side.
        /// </summary>
        private static Task<Message> NextReceived(MobileBackend.TeacherSupportApi.Chat chat)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from running inline inside
            // the chat's event handler.
            var received = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<Message> handler = null;
            // The handler is declared first and assigned after, so it can remove itself.
            handler = m =>
            {
                // The event also fires for the user's own messages; those are skipped, so only a
                // teacher-side message completes the task.
                if (m.sentByCurrentUser)
                    return;
                chat.newMessageEvent -= handler;
                received.TrySetResult(m);
            };
            // Callers subscribe before they trigger the teacher's message, so a reply that arrives
            // quickly is not missed.
            chat.newMessageEvent += handler;
            return received.Task;
        }

        [Fact]
        public async Task Phone_SignsUpAndInWithTheLoggedCode_NotWithAWrongOrEmptyOne_AndLogoutForgetsIt()
        {
            // A different number from TestChat.PHONE, so the first request is a sign-up
            // (isUserRegistered is false).
            const string phone = "+44 7700 900123";
            await SignedIn();
            var client = await ChatClient.GetInstance();
            // A two-digit number is refused with PHONE_NUMBER_INVALID.
            var invalid = await Assert.ThrowsAsync<TelegramReqestException>(() => client.SendPhoneConfirmationRequest("12"));
            Assert.Equal("PHONE_NUMBER_INVALID", invalid.errorMessage);

            var signUp = await client.SendPhoneConfirmationRequest(phone);
            Assert.False(signUp.isUserRegistered);
            var code = Code(phone);
            // Picks a code that cannot be the real one: 54321 when the logged code is 12345,
            // otherwise 12345.
            signUp.SetPhoneCode(code == "12345" ? "54321" : "12345");
            Assert.Equal(PhoneConfirmationResult.PhoneCodeInvalid, await client.ConfirmPhoneNumber(signUp, country));
            // A code of only whitespace counts as empty.
            signUp.SetPhoneCode(" ");
            Assert.Equal(PhoneConfirmationResult.PhoneCodeEmpty, await client.ConfirmPhoneNumber(signUp, country));
            signUp.SetPhoneCode(code);
            Assert.Equal(PhoneConfirmationResult.OK, await client.ConfirmPhoneNumber(signUp, country));
            Assert.True(await client.IsLoggedIn());
            Assert.Equal(country, UserProfile.Retrieve().userCountryForChat);
            // Confirming with the same request after success reports the code as expired.
            Assert.Equal(PhoneConfirmationResult.PhoneCodeExpired, await client.ConfirmPhoneNumber(signUp, country)); // used up

            // After logout, a fresh instance is signed out. The same phone then signs in as a
            // registered user, and the final logout leaves SignedIn to restore TestChat.PHONE.
            await UserProfile.Logout();
            client = await ChatClient.GetInstance();
            Assert.False(await client.IsLoggedIn());

            var signIn = await client.SendPhoneConfirmationRequest(phone);
            Assert.True(signIn.isUserRegistered);
            signIn.SetPhoneCode(Code(phone));
            Assert.Equal(PhoneConfirmationResult.OK, await client.ConfirmPhoneNumber(signIn, country));
            Assert.True(await client.IsLoggedIn());
            await UserProfile.Logout();
        }

        [Fact]
        public async Task Message_ReachesTheTeacher_WhoseReplyArrives_AndBothStayInTheHistory()
        {
            var chat = await (await SignedIn()).GetChat(topic);
            // Subscribing before sending ensures the reply cannot slip past the handler.
            var reply = NextReceived(chat);

            var question = chat.CreateNewTextMessage("Where does the adverb go?");
            await chat.SendMessage(question);
            Assert.NotNull(question.id);
            Assert.Contains("to @sample_english_bot: Where does the adverb go?; answer with: reply +491701234567 <text>", Log());

            // The reply command makes the service answer as the teacher for that phone.
            Assert.StartsWith("Sent message", messaging.Execute("reply +491701234567 After the verb."));
            var answer = await Within(reply);
            Assert.Equal("After the verb.", answer.text);
            Assert.False(answer.sentByCurrentUser);

            var history = await chat.LoadHistory();
            // History comes back newest first: the reply is at index 0 and the question at index
            // 1.
            Assert.Equal(new[] {"After the verb.", "Where does the adverb go?"}, history.Take(2).Select(m => m.text));
            Assert.Equal(question.id, history[1].id);
            // The start command message is not part of the loaded history.
            Assert.DoesNotContain(history, m => m.text == Message.startCommandMessageText);
        }

        [Fact]
        public async Task Photo_IsUploadedAndFetchedBack_BothWays_ButNotWhatIsNoImage()
        {
            var chat = await (await SignedIn()).GetChat(topic);
            var png = Png(640, 480, 600 * 1024); // two upload parts

            var sent = chat.CreateNewPictureMessage(png);
            await chat.SendMessage(sent);
            var stored = (await chat.LoadHistory()).Single(m => m.id == sent.id);
            // Both the Full and the Thumb request must return exactly the uploaded bytes.
            Assert.Equal(png, await stored.picture.GetPictureBytes(PictureInfo.SizeType.Full));
            Assert.Equal(png, await stored.picture.GetPictureBytes(PictureInfo.SizeType.Thumb));

            // The file goes in the messaging folder, from which the photo command sends it to the
            // app.
            var file = Path.Combine(messagingFolder, "teacher.png");
            File.WriteAllBytes(file, Png(320, 320, 2000));
            var received = NextReceived(chat);
            Assert.StartsWith("Sent message", messaging.Execute($"photo +491701234567 {file}"));
            Assert.Equal(File.ReadAllBytes(file), await (await Within(received)).picture.GetPictureBytes(PictureInfo.SizeType.Full));

            // Three bytes hold no width or height, and the send fails with
            // PHOTO_INVALID_DIMENSIONS.
            var error = await Assert.ThrowsAsync<TelegramReqestException>(() => chat.SendMessage(chat.CreateNewPictureMessage(new byte[] {1, 2, 3})));
            Assert.Equal("PHOTO_INVALID_DIMENSIONS", error.errorMessage);
        }

        [Fact]
        public async Task DeletedMessage_LeavesTheHistory()
        {
            var chat = await (await SignedIn()).GetChat(topic);
            var kept = chat.CreateNewTextMessage("kept");
            var deleted = chat.CreateNewTextMessage("sent by mistake");
            await chat.SendMessage(kept);
            await chat.SendMessage(deleted);

            await chat.DeleteMessage(deleted);

            var ids = (await chat.LoadHistory()).Select(m => m.id).ToList();
            Assert.Contains(kept.id, ids);
            // The deleted message must be gone while the other message stays.
            Assert.DoesNotContain(deleted.id, ids);
        }

        [Fact]
        public async Task UserNames_ResolveToTheBrandingsBot_AnUnknownOneIsRefused()
        {
            await SignedIn();
            // A separate Telegram client is started here and disposed in finally.
            var client = Platform.GetTelegramClient();
            await client.Start();
            try
            {
                // The bot's username comes from the chat configuration for this topic.
                var bot = await client.ResolveUsername(ChatClient.config.chatBotUsernames[topic]);
                Assert.Equal(Constructor.userForeign, bot.constructor);
                var unknown = await Assert.ThrowsAsync<TelegramReqestException>(() => client.ResolveUsername("no_such_bot"));
                Assert.Equal("USERNAME_NOT_OCCUPIED", unknown.errorMessage);
            }
            finally
            {
                client.Dispose();
            }
        }

        [Fact]
        public async Task LostConnection_IsReported_AndMadeAgain_WhenTheServiceIsBack()
        {
            var chat = await (await SignedIn()).GetChat(topic);
            // A BlockingCollection lets the test wait, with a timeout, for state changes raised on
            // another thread.
            var states = new System.Collections.Concurrent.BlockingCollection<bool>();
            chat.connectionStateEvent += states.Add;

            // Disposing the service drops the connection, which must be reported as false.
            messaging.Dispose();
            Assert.True(states.TryTake(out var lost, TimeSpan.FromSeconds(10)));
            Assert.False(lost);
            // The restart reuses the same URL and folder and is stored in the shared field, so
            // Cleanup disposes the new instance.
            messaging = MessagingService.Start(messagingUrl, messagingFolder, Path.Combine(messagingFolder, "no-content"));
            Assert.True(states.TryTake(out var back, TimeSpan.FromSeconds(10)));
            Assert.True(back);
            chat.connectionStateEvent -= states.Add;

            // A message sent after reconnecting must go through.
            await chat.SendMessage(chat.CreateNewTextMessage("still there?"));
        }
    }
}
