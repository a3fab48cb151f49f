/*
 * Wraps a Telegram client in a lazily started, process-wide instance and uses it to provide the
 * app with one support chat per topic, shared with a teacher contact and a bot. GetInstance starts
 * the underlying client once. Stop detaches and disposes it, so a later GetInstance builds a new
 * one. GetChat caches the setup for each topic: it contacts the bot, creates the group on first
 * use and remembers its id per phone number in the user profile. Chat setup reads the
 * authenticated user, so it depends on a prior successful sign-in through the phone confirmation
 * methods.
 */
using SolvoVia.Common;
using SolvoVia.TeacherSupportApi;
using SolvoVia.TeacherSupportApi.TelegramNew;
using MobileBackend.UserData;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telegram.Net.Core;
using Telegram.Net.Core.MTProto;

namespace MobileBackend.TeacherSupportApi
{
	public class ChatClient : System.IDisposable
	{
		public static SolvoVia.Configuration.PublisherBrandingConfiguration.MobileConfiguration.ChatFeatureConfiguration config
		{
			get
			{
				var chatFeature = UserProfile.publisherBranding.config.mobile.chatFeature;
				// In debug builds, this fails when the publisher branding has no chat feature
				// configured.
				AlpDebug.Verify(chatFeature != null);
				return chatFeature;
			}
		}

		public static async Task<TeacherSupportSubscription> GetSubscription() => await ITeacherSupportService.instance.GetUserSubscription().ConfigureAwait(false);

		#region Initialization and stop

		public static Task<ChatClient> GetInstance()
		{
			// Double-checked locking: the outer test skips the lock once the lazy exists, and the
			// inner test stops two racing callers from each storing their own lazy.
			if (instance == null)
				lock (instanceInitSyncRoot)
				{
					if (instance == null)
						instance = new AsyncLazy<ChatClient>(GetInstanceImpl);
				}

			return instance.GetAsync();
		}

		private static async Task<ChatClient> GetInstanceImpl()
		{
			var clientImpl = Platform.GetTelegramClient();
			// The connection state is only logged; a client that reports disconnected is still
			// wrapped and returned.
			var connectionState = await clientImpl.Start().ConfigureAwait(false);

			Logger.Info($"Created new Telegram client. State: {(connectionState ? "connected" : "disconnected")}");

			return new ChatClient(clientImpl);
		}

		public static async Task Stop()
		{
			AsyncLazy<ChatClient> localInstance = null;
			// Taking the lazy and clearing the field under the lock means two concurrent Stop
			// calls dispose the client only once. A GetInstance call after this point starts a
			// fresh client.
			lock (instanceInitSyncRoot)
			{
				if (instance != null)
				{
					localInstance = instance;
					instance = null;
				}
			}

			if (localInstance != null)
			{
				Logger.Info("Closing ChatClient");

				// Awaiting the lazy here waits for a start still in progress, so the client is
				// disposed only after it exists.
				var client = await localInstance.GetAsync().ConfigureAwait(false);
				client.Dispose();
			}
		}

		public static async Task ResetCache()
		{
			await TelegramChatSession.Initialize().ConfigureAwait(false);
			Logger.Info("Reset TelegramChatSession cache");
		}

		private static readonly object instanceInitSyncRoot = new object();

		private readonly System.Collections.Concurrent.ConcurrentDictionary<ChatTopic, AsyncLazy<Chat>>
			chats = new System.Collections.Concurrent.ConcurrentDictionary<ChatTopic, AsyncLazy<Chat>>();

		ChatClient(ITelegramClient clientImpl)
		{
			this.clientImpl = clientImpl;
		}

		async Task<SolvoVia.TeacherSupportApi.ChatId> InitiateChat(ImportedContact botContact, ChatTopic chatTopic)
		{
			// Imports the teacher phone configured for this topic as a contact. Single throws
			// unless exactly one user comes back.
			var resolveContactsResult = await clientImpl.ImportContactByPhoneNumber(
				config.chatPhones[chatTopic].value, "Support", "Teacher", true).ConfigureAwait(false);
			var importedContact = ToImportedContact(resolveContactsResult.users.Single());

			var userProfile = UserProfile.Retrieve();

			AlpDebug.Verify(clientImpl.authenticatedUser != null);
			var chatTitle = new ChatWithBotAndTeacherTitle(chatTopic, userProfile.registrationData.firstName, userProfile.registrationData.lastName, clientImpl.authenticatedUser.id);
			var chatInitResult = (await clientImpl.CreateChat(chatTitle.value,
				new List<InputUser>
				{
					new InputUserContactConstructor(importedContact.chatUserId.value),
					new InputUserForeignConstructor(botContact.chatUserId.value, botContact.accessHash),
				}).ConfigureAwait(false)).FromAbstract();

			// The new chat's id is read from the service message that CreateChat returns. Any
			// other message shape yields null, which the verify below reports.
			var chatId = ((chatInitResult.message as MessageServiceConstructor)?.toId as PeerChatConstructor)?.chatId;
			AlpDebug.Verify(chatId.HasValue);
			// The signed-in account leaves the group right after creating it. Only the group id is
			// returned and kept.
			await clientImpl.LeaveChat(chatId.Value).ConfigureAwait(false);
			return new SolvoVia.TeacherSupportApi.ChatId(chatId.Value);
		}

		#endregion

		public async Task<Chat> GetChat(ChatTopic chatTopic)
		{
			// Concurrent callers for the same topic share whichever lazy is stored in the
			// dictionary, so they await one setup and are handed the same chat.
			return await chats.GetOrAdd(chatTopic, () => new AsyncLazy<Chat>(() => GetChatImpl(chatTopic))).GetAsync().ConfigureAwait(false);
		}

		public MobilePhoneNumber GetCallPhoneNumber()
		{
			// Indexed by the country that ConfirmPhoneNumber saved to the profile after a
			// successful sign-in.
			return config.callPhones[UserProfile.Retrieve().userCountryForChat];
		}

		async Task<Chat> GetChatImpl(ChatTopic chatTopic)
		{
			var botUser = (await clientImpl.ResolveUsername(config.chatBotUsernames[chatTopic]).ConfigureAwait(false));
			var botContact = ToImportedContact(botUser);

			// The bot receives the start command every time a chat is set up, including when a
			// stored chat id is reused.
			await clientImpl.SendMessageToForeignContact(botContact.chatUserId.value, botContact.accessHash, Message.startCommandMessageText).ConfigureAwait(false);

			var userProfile = UserProfile.Retrieve();
			// Chat ids are grouped by the signed-in phone number, so a different account on the
			// same profile creates its own chats.
			var phoneChats = userProfile.telegramChatsPerPhoneNumber.GetOrAdd(clientImpl.authenticatedUser.phone, () => new Dictionary<ChatTopic, SolvoVia.TeacherSupportApi.ChatId>());
			if (!phoneChats.ContainsKey(chatTopic))
			{
				phoneChats[chatTopic] = await InitiateChat(botContact, chatTopic).ConfigureAwait(false);
				userProfile.Store();

#pragma warning disable 4014 // no need to wait till synchronization completed, but make sure it will be synchronized soon
				// Synchronization is started without awaiting, so the newly stored chat id reaches
				// the server soon without delaying the caller.
				MobileBackend.MobileSynchronization.WaitUntilSynchronizationCompleted().NoAwait();
#pragma warning restore 4014
			}

			var chatId = phoneChats[chatTopic];
			return new Chat(botContact, clientImpl, chatId, chatTopic);
		}

		public async Task<bool> IsLoggedIn()
		{
			// Marked async but awaits nothing; the authorization check runs synchronously and is
			// wrapped in a completed task.
			return clientImpl.IsUserAuthorized();
		}

		public async Task<PhoneConfirmationRequest> SendPhoneConfirmationRequest(string phoneNumber)
		{
			var sentCode = await clientImpl.SendCode(phoneNumber, VerificationCodeDeliveryType.sms).ConfigureAwait(false);

			return new PhoneConfirmationRequest(phoneNumber, sentCode.phoneCodeHash, sentCode.phoneRegistered);
		}

		public async Task<PhoneConfirmationResult> ConfirmPhoneNumber(PhoneConfirmationRequest confirmationRequest,
			CountryInfo.IsoAlpha3Code userCountry)
		{
			// The request must already carry the code the user entered.
			AlpDebug.Verify(confirmationRequest.isCompleted);

			var userProfile = UserProfile.Retrieve();
			try
			{
				// An already registered number signs in; otherwise the account is registered using
				// the first and last name from the profile.
				if (confirmationRequest.isUserRegistered)
				{
					await clientImpl.SignIn(confirmationRequest.phoneNumber, confirmationRequest.codeHash,
						confirmationRequest.code).ConfigureAwait(false);
				}
				else
				{
					await clientImpl.SignUp(confirmationRequest.phoneNumber, confirmationRequest.codeHash,
						confirmationRequest.code, userProfile.registrationData.firstName,
						userProfile.registrationData.lastName).ConfigureAwait(false);
				}

				// The country is saved only after sign-in or sign-up succeeds, and
				// GetCallPhoneNumber later reads it.
				userProfile.userCountryForChat = userCountry;
				userProfile.Store();

				return PhoneConfirmationResult.OK;
			}
			catch (TelegramReqestException ex)
			{
				return MapPhoneConfirmationErrorOrThrow(ex);
			}
		}

		PhoneConfirmationResult MapPhoneConfirmationErrorOrThrow(TelegramReqestException ex)
		{
			// Four known Telegram error strings become results the caller can show; any other
			// error is rethrown.
			switch (ex.errorMessage)
			{
				case "PHONE_NUMBER_INVALID":
					return PhoneConfirmationResult.PhoneNumberInvalid;
				case "PHONE_CODE_EMPTY":
					return PhoneConfirmationResult.PhoneCodeEmpty;
				case "PHONE_CODE_EXPIRED":
					return PhoneConfirmationResult.PhoneCodeExpired;
				case "PHONE_CODE_INVALID":
					return PhoneConfirmationResult.PhoneCodeInvalid;
				default:
					throw ex;
			}
		}

		public async Task<byte[]> GetPictureBytes(PictureInfo pictureInfo, PictureInfo.SizeType sizeType)
		{
			return await pictureInfo.GetPictureBytes(clientImpl, sizeType).ConfigureAwait(false);
		}

		internal static ImportedContact ToImportedContact(User user)
		{
			ImportedContact result = null;

			// The three handled user kinds each carry an id and access hash. Any other kind makes
			// the method return null.
			switch (user.constructor)
			{
				case Constructor.userRequest:

					var userRequestConstructor = user as UserRequestConstructor;
					AlpDebug.Verify(userRequestConstructor != null);
					result = new ImportedContact(userRequestConstructor.id, userRequestConstructor.accessHash);

					break;

				case Constructor.userContact:

					var userContactConstructor = user as UserContactConstructor;
					AlpDebug.Verify(userContactConstructor != null);
					result = new ImportedContact(userContactConstructor.id, userContactConstructor.accessHash);

					break;

				case Constructor.userForeign:

					var userForeignConstructor = user as UserForeignConstructor;
					AlpDebug.Verify(userForeignConstructor != null);
					result = new ImportedContact(userForeignConstructor.id, userForeignConstructor.accessHash);

					break;
				default:
					// Skip other cases
					break;
			}

			return result;
		}

		#region Imlementation

		private static AsyncLazy<ChatClient> instance;
		private readonly ITelegramClient clientImpl;

		#endregion

		public void Dispose()
		{
			clientImpl.Dispose();
		}
	}
}
