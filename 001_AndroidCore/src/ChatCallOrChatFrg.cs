/*
 * Shows call, chat and forum buttons for one selected chat topic and sends each tap to the
 * matching flow. getInstance stores the topic's model value in the arguments bundle, and OnCreate
 * rebuilds SelectedTopic from it, creating an empty ChatInitializationViewModel when the fragment
 * is recreated without one. Every button goes through ButtonClick, which checks the network before
 * running the action, while InitActionButtons refreshes subscriptions and dims unavailable
 * actions. A blocked action opens a shop dialog. Call and chat need a login, and otherwise hand
 * off to phone registration with a callback that resumes the action afterwards.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Android.Net;
using SolvoVia.TeacherSupportApi;
using Android.Support.Design.Widget;
using Mobile.Chat;
using Android.Core.Sources.Onboarding;
using Mobile.Onboarding;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Base;
using SolvoVia.Web;
using Android.Core.Sources.Screens.Chat;
using Mobile.Tools;
using Mobile.Core.Tools;

namespace Android.Core
{
	public class ChatCallOrChatFrg : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// Bundle key for the topic model value, written by getInstance and read back by OnCreate.
		/// </summary>
		private static readonly string MODEL_ID = "MODEL_ID";

		private View mRootView;
		private ImageView mCallButton;
		private ImageView mChatButton;
		private ImageView mForumButton;

		/// <summary>
		/// Assigned directly by getInstance, so it is null after the system recreates the fragment,
		/// and OnCreate then creates a new one.
		/// </summary>
		ChatInitializationViewModel ViewModel;

		/// <summary>
		/// Reads viewModel.SelectedTopic.Model.value, so the view model passed in must already have
		/// a selected topic.
		/// </summary>
		public static ChatCallOrChatFrg getInstance(ChatInitializationViewModel viewModel)
		{
			ChatCallOrChatFrg frag = new ChatCallOrChatFrg() { ViewModel = viewModel };
			Bundle bundle = new Bundle();
			bundle.PutString(MODEL_ID, viewModel.SelectedTopic.Model.value);
			frag.Arguments = bundle;
			return frag;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// When an id is stored, SelectedTopic is always replaced by a new ChatTypeViewModel
			// built from it with an empty IndexPath, so the enabled flags are read from that new
			// object. When no id is stored, the current topic is kept.
			if (Arguments != null)
			{
				if (ViewModel == null) { ViewModel = new ChatInitializationViewModel(); }
				string id = Arguments.GetString(ChatCallOrChatFrg.MODEL_ID);
				if (id == null) { return; }
				ChatTypeViewModel viewModel = new ChatTypeViewModel(new ChatTopic(id), new IndexPath());
				ViewModel.SelectedTopic = viewModel;
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			mRootView = inflater.Inflate(Resource.Layout.lj_chat_call_or_chat, container, false);

			mRootView.SetBackgroundColor(Color.FromRGB(255, 255, 255, 255).ToAndroidColor());

			mCallButton = (ImageView)mRootView.FindViewById(Resource.Id.chat_button_call);
			mChatButton = (ImageView)mRootView.FindViewById(Resource.Id.chat_button_chat);
			mForumButton = (ImageView)mRootView.FindViewById(Resource.Id.chat_button_forum);
			// Reads ViewModel.TopicName, so OnCreate must already have set up the view model.
			mRootView.FindViewById<TextView>(Resource.Id.title).Text = Mobile.Tools.Localized.German.Chat.Actions.Description(ViewModel.TopicName);

			mCallButton.Click += (sender, args) => ButtonClick(Call);
			mChatButton.Click += (sender, args) => ButtonClick(Chat);
			mForumButton.Click += (sender, args) => ButtonClick(Forum);

			// Runs as async void, so the buttons keep their default alpha until the subscription
			// update finishes.
			InitActionButtons();

			OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(Mobile.Onboarding.BaseOnboardingItem.Chat.ChatForum, mForumButton));

			return mRootView;
		}

		/// <summary>
		/// Shows a progress dialog while the subscriptions update, then sets each button to 1 or
		/// 0.4 alpha. If an RpcClientException is raised, an error dialog is shown and the alpha
		/// step still runs with the current flags.
		/// </summary>
		private async void InitActionButtons()
		{
			var loader = ProgressDialogFrg.PresentInFragment(this);

			try
			{
				await ChatTypeViewModel.UpdateSubscriptions();
				loader.DismissInFragment(this);
			}
			catch (RpcClientException e)
			{
				Utils.HandleManagedErrorAndCreateDialog(Activity, e, null, CommonResources.ButtonText.Ok);
			}

			// Example: with call enabled and forum disabled, call gets 1 and forum gets 0.4.
			// Dimmed buttons still take taps, and their actions then open the shop alert.
			float alphaIfNotAvailable = 0.4f;

			mCallButton.Alpha = ViewModel.SelectedTopic.IsCallEnabled ? 1 : alphaIfNotAvailable;
			mChatButton.Alpha = ViewModel.SelectedTopic.IsChatEnabled ? 1 : alphaIfNotAvailable;
			mForumButton.Alpha = ViewModel.SelectedTopic.IsForumEnabled ? 1 : alphaIfNotAvailable;
		}

		/// <summary>
		/// Called by the confirm button of the call dialog. It uses the parent fragment's context
		/// both to query telephony and to start the call.
		/// </summary>
		private void OnCallConfirmClick(string aNumber)
		{
			TelephonyManager telMgr = (TelephonyManager)ParentFragment.Context.GetSystemService(Context.TelephonyService);
			// A device without a phone radio cannot place calls, so an error dialog is shown
			// instead of the call intent.
			if (telMgr.PhoneType == PhoneType.None)
			{
				new AlertDialog.Builder(Context).SetTitle(Mobile.Tools.Localized.Common.Alert.Error)
				.SetMessage(Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.DeviceCannotCall)
				.SetNegativeButton(Mobile.Tools.Localized.German.Button.Ok, (a, b) => { })
				.Create().Show();
				return;
			}

			// Intent.ActionCall places the call directly instead of opening the dialer, which on
			// Android requires the CALL_PHONE permission.
			Intent callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + aNumber));
			ParentFragment.StartActivity(callIntent);
		}

		private void ShowChatScreen()
		{
			(ParentFragment as IChatCallback).ShowChatMessageScreen(ViewModel);
		}

		/// <summary>
		/// Shared gate for all three buttons. When offline, it shows a snackbar and the action does
		/// not run.
		/// </summary>
		private void ButtonClick(Action action)
		{
			if (!Utils.HasNetworkConnection(Activity))
			{
				Snackbar.Make(View, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
				return;
			}
			action();
		}

		/// <summary>
		/// Checks the enabled flag before the login. A user who is not logged in is sent to phone
		/// registration instead of seeing the call dialog.
		/// </summary>
		private async void Call()
		{
			if (!ViewModel.SelectedTopic.IsCallEnabled)
			{
				OpenShopAlert(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicCallBlocked);
				return;
			}

			if (await ViewModel.IsLoggedIn())
			{
				await ShowCallScreen();
			}
			else {
				// Must be assigned before ShowPhoneRegistrationScreen so that finishing
				// registration can pop back to the topics screen and then show the call dialog.
				ViewModel.InitializationCompletedAction = async (sender, e) =>
				{
					(ParentFragment as IChatCallback).PopToChatTopicsScreen();
					await ShowCallScreen();
				};
				(ParentFragment as IChatCallback).ShowPhoneRegistrationScreen(ViewModel);
			}
		}

		/// <summary>
		/// Awaits the teacher's number and shows it in a confirmation dialog. Confirming passes the
		/// number to OnCallConfirmClick, and cancelling does nothing.
		/// </summary>
		private async System.Threading.Tasks.Task ShowCallScreen()
		{
			string teacherPhoneNumber = await ViewModel.GetTeacherPhone();
			new AlertDialog.Builder(ParentFragment.Context).SetTitle(Mobile.Tools.Localized.German.Chat.Actions.CallAlertTitle)
			.SetMessage(teacherPhoneNumber)
			.SetNegativeButton(Mobile.Tools.Localized.German.Button.Cancel, (a, b) => { })
			.SetPositiveButton(Mobile.Tools.Localized.German.Chat.Actions.CallAction, (a, b) => OnCallConfirmClick(teacherPhoneNumber))
			.Create().Show();
		}

		/// <summary>
		/// Unlike call and chat, the forum needs no login and opens GetForumUrl with a view intent.
		/// </summary>
		private void Forum()
		{
			if (!ViewModel.SelectedTopic.IsForumEnabled)
			{
				OpenShopAlert(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicForumBlocked);
				return;
			}

			Intent intent = new Intent(Intent.ActionView);
			intent.SetData(Android.Net.Uri.Parse(ViewModel.GetForumUrl));
			StartActivity(intent);
		}

		/// <summary>
		/// Works like Call, but it shows a loader around the login check. After registration it
		/// pops back to the chat actions screen, not the topics screen, before opening the chat.
		/// </summary>
		private async void Chat()
		{
			if (!ViewModel.SelectedTopic.IsChatEnabled)
			{
				OpenShopAlert(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicChatBlocked);
				return;
			}

			var loader = ProgressDialogFrg.PresentInFragment(this);
			bool isLoggedIn = await ViewModel.IsLoggedIn();
			loader.DismissInFragment(this);
			if (isLoggedIn)
			{
				ShowChatScreen();
			}
			else
			{
				ViewModel.InitializationCompletedAction = (sender, e) =>
				{
					(ParentFragment as IChatCallback).PopToChatActionsScreen();
					ShowChatScreen();
				};
				(ParentFragment as IChatCallback).ShowPhoneRegistrationScreen(ViewModel);
			}
		}

		/// <summary>
		/// Used by all three actions when they are blocked. The positive button opens ShopUrl for
		/// the current topic's model.
		/// </summary>
		private void OpenShopAlert(string aMessage)
		{
			ChatModalDialog dialog = new ChatModalDialog(Activity, ChatModalDialog.DialogState.Subject, aMessage);
			dialog.SetPositiveButtonAction((a, b) =>
			{
				Intent intentUrl = new Intent(Intent.ActionView);
				intentUrl.SetData(Android.Net.Uri.Parse(ViewModel.ShopUrl(ViewModel.SelectedTopic.Model)));
				StartActivity(intentUrl);
			});
			dialog.Show();
		}
	}
}
