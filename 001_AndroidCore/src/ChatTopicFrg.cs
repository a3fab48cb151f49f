/*
 * Lists chat topics in a two-column grid and sends a tap either to the actions screen or to a shop
 * dialog. InitAsyncData refreshes subscriptions, fetches a new topic list and binds a
 * ChatTopicAdapter. It runs when the view is created and again on every change reported by the
 * network receiver registered in OnStart. The adapter calls back OnChatTopicClick, which stores
 * the chosen topic in the fragment's ChatInitializationViewModel and passes it to the parent
 * fragment through IChatCallback. A trial strip shows the trial state held in static
 * ChatTypeViewModel values.
 */
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Core.Sources.Utils;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using SolvoVia.TeacherSupportApi;
using Android.Net;
using Mobile.Chat;
using Android.Core.Sources.Screens.Chat;
using System;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources;

namespace Android.Core
{
	public class ChatTopicFrg : Fragment
	{
		RecyclerView GridView;
		/// <summary>
		/// Public and static, so changing it affects the column count of every grid created
		/// afterwards.
		/// </summary>
		public static int ColumnCount = 2;
		/// <summary>
		/// Holds the most recent list view model, and InitAsyncData compares against it to drop
		/// stale loads.
		/// </summary>
		ChatTypeListViewModel ViewModel;
		private static readonly string MODEL_ID = "MODEL_ID";
		
		private TextView mActionbarTitleTv;
		private TextView mTrialStripView;

		private View mRootView;
		private ProgressDialogFrg mProgressDialogFrg;

		/// <summary>
		/// Created once in OnCreate and reused. Its SelectedTopic is overwritten on each tap on an
		/// enabled topic.
		/// </summary>
		ChatInitializationViewModel mViewModel;
		/// <summary>
		/// Created fresh on every OnStart and unregistered in OnPause.
		/// </summary>
		NetworkStateReceiver mNetworkStateReceiver;

		public static ChatTopicFrg getInstance()
		{
			return new ChatTopicFrg();
		}
				
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			mViewModel = new ChatInitializationViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			mProgressDialogFrg = new ProgressDialogFrg();

			mRootView = inflater.Inflate(Resource.Layout.lj_chat_topic, container, false);
			mRootView.SetBackgroundColor(Mobile.Tools.Color.FromRGB(255, 255, 255, 255).ToAndroidColor());
			mRootView.FindViewById<TextView>(Resource.Id.title).Text = Mobile.Tools.Localized.German.Chat.Topics.Description;

			// Recycler view for topics
			GridView = mRootView.FindViewById<RecyclerView>(Resource.Id.topic_list);
			GridLayoutManager layoutManager = new GridLayoutManager(Activity, ColumnCount);
			GridView.SetLayoutManager(layoutManager);
			GridView.AddItemDecoration(new ChatTopicItemDecoration());
			GridView.HasFixedSize = true;

			TextView goBackToHomeTv = mRootView.FindViewById<TextView>(Resource.Id.btn_go_home);
			goBackToHomeTv.Text = Mobile.Tools.Localized.German.Chat.Topics.GoHomeButtonTitle;
			FontsUtil.applyCustomFont(goBackToHomeTv, FontsUtil.BaufraDemibold);
			
			// Navigates home through the hosting activity cast to MainActivity.
			goBackToHomeTv.Click += (a, b) => (Activity as MainActivity).ShowHomePage();
			mTrialStripView = mRootView.FindViewById<TextView>(Resource.Id.label_trial);
			InitAsyncData();

			return mRootView;
		}

		/// <summary>
		/// The receiver calls InitAsyncData on every network state change, whether connected or
		/// not, so the list is reloaded each time.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			mNetworkStateReceiver = new NetworkStateReceiver();
			mNetworkStateReceiver.OnNetworkStateChanged = (connected) => { InitAsyncData(); };
			Activity.RegisterReceiver(mNetworkStateReceiver, NetworkStateReceiver.GetIntentFilter());
		}

		/// <summary>
		/// Any exception from UnregisterReceiver is caught and ignored.
		/// </summary>
		public override void OnPause()
		{
			base.OnPause();
			if (mNetworkStateReceiver != null)
			{
				try
				{
					Activity.UnregisterReceiver(mNetworkStateReceiver);
				}
				catch (Exception e) { }
			}
		}

		/// <summary>
		/// Uses Invisible rather than Gone, so the strip keeps its layout space even when trial is
		/// off.
		/// </summary>
		private void RefreshTrialStripVisibility()
		{
			if (mTrialStripView != null && !mTrialStripView.IsDisposed() && mViewModel != null)
			{
				mTrialStripView.Visibility = ChatTypeViewModel.IsTrialEnabled ? ViewStates.Visible : ViewStates.Invisible;
				mTrialStripView.Text = Mobile.Tools.Localized.German.Chat.Topics.TrialText(ChatTypeViewModel.TrialDaysLeft);
			}
		}

		/// <summary>
		/// Each call makes its own list view model current before awaiting. Example: if two network
		/// changes fire and the first fetch finishes last, its viewModel no longer equals ViewModel
		/// and it returns without binding. A subscription error shows a dialog, but the fetch still
		/// runs.
		/// </summary>
		private async void InitAsyncData()
		{
			var viewModel = new ChatTypeListViewModel();
			ViewModel = viewModel;
			SetLoading(true);

			try
			{
				await ChatTypeViewModel.UpdateSubscriptions();
			}
			catch (Exception e) { Utils.HandleManagedErrorAndCreateDialog(Activity, e, null, Mobile.Core.Tools.CommonResources.ButtonText.Ok); }

			await viewModel.FetchAsync();

			// A stale load also skips SetLoading(false), which is left to the newer call.
			if (viewModel != ViewModel)
				return;

			var adapter = new ChatTopicAdapter(viewModel, this);
			GridView.SetAdapter(adapter);

			SetLoading(false);
			RefreshTrialStripVisibility();
		}

		public void OnChatTopicClick(ChatTypeViewModel aViewModel)
		{
			if (!Utils.HasNetworkConnection(this.Activity))
			{
				Snackbar.Make(this.View, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
				return;
			}

			// The model is captured before the dialog so that its button opens the page for this
			// topic.
			ChatTopic topic = aViewModel.Model;
			if (aViewModel.IsEnabled)
			{
				mViewModel.SelectedTopic = aViewModel;
				(ParentFragment as IChatCallback).ShowActionsScreen(mViewModel);
			}
			else
			{
				ChatModalDialog dialog = new ChatModalDialog(Activity, ChatModalDialog.DialogState.Subject,
					Mobile.Tools.Localized.German.Chat.Alert.ChatTopicBlocked);
				dialog.SetPositiveButtonAction((a, b) => OpenWebPageForTopic(topic));
				dialog.Show();
			}
		}

		private void OpenWebPageForTopic(ChatTopic topic)
		{
			Intent intentUrl = new Intent(Intent.ActionView);
			intentUrl.SetData(Android.Net.Uri.Parse(mViewModel.ShopUrl(topic)));
			StartActivity(intentUrl);
		}

		/// <summary>
		/// When enabled is true but the dialog is already added, the first condition fails and the
		/// else branch dismisses it.
		/// </summary>
		private void SetLoading(bool enabled)
		{
			if (enabled && mProgressDialogFrg != null && !mProgressDialogFrg.IsAdded)
			{
				mProgressDialogFrg.Show(ChildFragmentManager, Mobile.Tools.Localized.German.Loading);
			}
			else if (mProgressDialogFrg != null)
			{
				// DismissAllowingStateLoss does not throw when the fragment's state has already
				// been saved.
				mProgressDialogFrg.DismissAllowingStateLoss();
			}
		}
	}

	/// <summary>
	/// Creates one ChatTopicViewHolder per entry in ViewModels, and each holder forwards its clicks
	/// to the fragment.
	/// </summary>
	class ChatTopicAdapter : RecyclerView.Adapter
	{
		ChatTypeListViewModel ViewModel;
		ChatTopicFrg Fragment;

		public ChatTopicAdapter(ChatTypeListViewModel aViewModel, ChatTopicFrg aFragment)
		{
			ViewModel = aViewModel;
			Fragment = aFragment;
		}

		public override int ItemCount
		{
			get
			{
				return ViewModel.ViewModels.Count;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// Resolves the view model through GetViewModel using the entry's IndexPath, rather
			// than binding the list entry directly.
			var viewModel = ViewModel.GetViewModel(ViewModel.ViewModels[position].IndexPath);
			var viewHolder = holder as ChatTopicViewHolder;
			// Reassigned on every bind, so a recycled holder reports the topic it currently shows.
			viewHolder.clickHandler = (sender, e) =>
			{
				Fragment.OnChatTopicClick(e);
			};
			viewHolder.Reload(viewModel);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.lj_chat_topic_view_holder, parent, false);
			return new ChatTopicViewHolder(view);
		}
	}
}
