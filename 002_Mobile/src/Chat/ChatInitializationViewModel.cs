/*
 * Drives the chat login and registration flow: it holds the user's choices (topic, country, phone)
 * and wraps the shared ChatClient. Each method that calls the client first clears ErrorMessage,
 * catches failures, and sets ErrorMessage to a user-facing text instead of throwing. Calls must
 * come in order. SendVerificationCode keeps the server's PhoneConfirmationRequest in
 * ConfirmedPhoneNumber. ConfirmVerificationCode then sets the entered code on that request and
 * confirms it with SelectedCountry's ISO code. Forum and shop URLs come from the app config.
 */
using System;
using Mobile.Home;
using Mobile.Core.ViewModel;
using System.Threading.Tasks;
using MobileBackend.TeacherSupportApi;
using System.Linq;
using Mobile.Core.Tools;
using Mobile.ViewModel;
using SolvoVia.TeacherSupportApi;
using Telegram.Net.Core;
using SolvoVia.Common;
using MobileBackend.UserData;

namespace Mobile.Chat
{
	public class ChatInitializationViewModel
	{
		public EventHandler<EventArgs> InitializationCompletedAction;

		public ChatTypeViewModel SelectedTopic;

		public CountryInfo SelectedCountry;

		/// <summary>
		/// For autofilling purposes
		/// </summary>
		public string UserPhone;

		ChatClient _client;

		/// <summary>
		/// In login/register flow, value from first step, user entered verification code value
		/// </summary>
		public string VerificationCode { get; set; }

		/// <summary>
		/// In login/register flow, phone confirmation info, got from server
		/// </summary>
		public PhoneConfirmationRequest ConfirmedPhoneNumber { get; private set; }

		/// <summary>
		/// Not null if was error after last login/register request. Contains text, that describes error,
		/// in user readable format
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// True when the app config has a chatFeature section; no other setting is checked.
		/// </summary>
		public static bool IsChatDefaultPage()
		{
			return Mobile.Tools.Application.config.mobile.chatFeature != null;
		}

		/// <summary>
		/// Requires SelectedTopic; maps its topic id to a display title, so "Math" reads
		/// "Mathematik".
		/// </summary>
		public string TopicName
		{
			get
			{
				return ChatTypeViewModel.GetTopicTitleByTopicId(SelectedTopic.Model.value);
			}
		}

		/// <summary>
		/// Gets the shared ChatClient once and caches it in _client, so later calls here don't
		/// await GetInstance again.
		/// </summary>
		async Task<ChatClient> Client()
		{
			if (_client == null)
			{
				_client = await ChatClient.GetInstance();
			}
			return _client;
		}

		/// <summary>
		/// Any failure, including failing to get the client, reads as not logged in, with the
		/// exception's own message in ErrorMessage.
		/// </summary>
		public async Task<bool> IsLoggedIn()
		{
			ErrorMessage = null;
			try
			{
				return await (await Client()).IsLoggedIn();
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e);
				ErrorMessage = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Sends the verification code via SMS
		/// </summary>
		/// <param name="phoneNumber">Phone.</param>
		public async Task<PhoneConfirmationRequest> SendVerificationCode(string phoneNumber)
		{
			ErrorMessage = null;
			try
			{
				// Kept so ConfirmVerificationCode can set the code on this same request; if the
				// call throws, the previous value stays and null is returned.
				ConfirmedPhoneNumber = await (await Client()).SendPhoneConfirmationRequest(phoneNumber);
				return ConfirmedPhoneNumber;
			}
			catch (TelegramReqestException e)
			{
				if (AlpDebug.isDebug)
				{
					System.Diagnostics.Debug.WriteLine(e.ToString());
				}
				// The server's error string picks the text: for "FLOOD_WAIT_30" the prefix is
				// stripped, "30" parses to 30 and FloodWait(30) is shown; an unparsable suffix or
				// any other error gives the generic retry text.
				if (string.Equals(e.errorMessage, "PHONE_NUMBER_INVALID"))
				{
					ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.PhoneNumberInvalid;
				}
				else if (!string.IsNullOrWhiteSpace(e.errorMessage) && e.errorMessage.StartsWith("FLOOD_WAIT_"))
				{
					int numberSeconds;
					if (int.TryParse(e.errorMessage.Replace("FLOOD_WAIT_", ""), out numberSeconds))
					{
						ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.FloodWait(numberSeconds);
					}
					else
					{
						ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.SomethingWrongTryAgain;
					}
				}
				else
				{
					ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.SomethingWrongTryAgain;
				}
			}
			catch (Exception e)
			{
				if (AlpDebug.isDebug)
				{
					System.Diagnostics.Debug.WriteLine(e.ToString());
				}
				ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.SomethingWrongTryAgain;
			}
			return null;
		}

		/// <summary>
		/// Must follow a successful SendVerificationCode, since the code is set on
		/// ConfirmedPhoneNumber; any exception here, whatever its cause, is reported as
		/// PhoneCodeInvalid with the CodeInvalid text.
		/// </summary>
		public async Task<PhoneConfirmationResult> ConfirmVerificationCode(string code)
		{
			ErrorMessage = null;
			try
			{
				ConfirmedPhoneNumber.SetPhoneCode(code);
				SolvoVia.Common.AlpDebug.Assert(SelectedCountry != null);
				return await (await Client()).ConfirmPhoneNumber(ConfirmedPhoneNumber, SelectedCountry.isoCode);
			}
			catch (Exception)
			{
				ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.CodeInvalid;
				return PhoneConfirmationResult.PhoneCodeInvalid;
			}
		}

		/// <summary>
		/// Returns the client's call number, or null with TeacherPhoneRequestFailed in ErrorMessage
		/// if getting the client or the number fails.
		/// </summary>
		public async Task<string> GetTeacherPhone()
		{
			try
			{
				ErrorMessage = null;
				return (await Client()).GetCallPhoneNumber().value;
			}
			catch (Exception)
			{
				ErrorMessage = Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.TeacherPhoneRequestFailed;
			}
			return null;
		}

		public string GetForumUrl
		{
			get
			{
				SolvoVia.Common.AlpDebug.Assert(SelectedTopic != null);
				// The forum URL map is keyed by the whole ChatTopic, not by its id string.
				return Mobile.Tools.Application.config.mobile.chatFeature.forumUrls[SelectedTopic.Model];
			}
		}

		public string ShopUrl(ChatTopic aTopic)
		{
			return Mobile.Tools.Application.config.mobile.chatFeature.shopUrls[aTopic];
		}

		/// <summary>
		/// Only these three results have a text; any other result yields null.
		/// </summary>
		public string VerificationCodeError(PhoneConfirmationResult aResult)
		{
			switch (aResult)
			{
				case PhoneConfirmationResult.PhoneCodeExpired:
					return Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.CodeExpired;
				case PhoneConfirmationResult.PhoneCodeInvalid:
					return Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.CodeInvalid;
				case PhoneConfirmationResult.PhoneNumberInvalid:
					return Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.PhoneNumberInvalid;
			}
			return null;
		}
	}
}
