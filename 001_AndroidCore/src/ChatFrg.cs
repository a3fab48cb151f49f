/*
 * Shows one chat topic as a scrolling message list with a text field, a send button and an image
 * button. The topic travels as JSON in the fragment arguments and becomes the view model in
 * OnCreate. OnStart registers a layout listener that detects the soft keyboard, then loads the
 * chat unless it is returning from an image pick. Sent texts and images are shown first, then
 * sent, and the view model's callbacks redraw the list on the UI thread. OnStop detaches those
 * callbacks and the timer, and OnPause removes the layout listener.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Provider;
using Android.Text;

using Android.Core.Sources;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Mobile.Chat;
using static Mobile.Tools.Localized.German;
using Mobile.ViewModel;
using MobileBackend.TeacherSupportApi;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.TeacherSupportApi;
using Android.Core.Sources.Screens.Practice;
using Mobile.Interface;
using Chat = Mobile.Tools.Localized.German.Chat;
using Message = MobileBackend.TeacherSupportApi.Message;

namespace Android.Core
{

	public class ChatFrg : Fragment
	{
		/// <summary>
		/// Bundle key under which getInstance stores the topic JSON and OnCreate reads it back.
		/// </summary>
		private static readonly string MODEL_ID = "MODEL_ID";
		/// <summary>
		/// Request codes that tell OnActivityResult whether the result comes from the gallery
		/// chooser or from the camera.
		/// </summary>
		public static readonly int PickImageId = 1000;
		public static readonly int TakeImageId = 1001;
		private RecyclerView RecyclerView;
		private RecyclerView.LayoutManager LayoutManager;
		private MessagesListAdapter Adapter;
		private Mobile.Chat.ChatListViewModel ViewModel;
		private EditText InputText;
		/// <summary>
		/// Last known line count of the input, so that only a change in line count re-scrolls the
		/// list.
		/// </summary>
		private int InputTextLineCount;
		private ImageButton SendButton;
		private View RootView;
		/// <summary>
		/// Set by OnActivityResult. The next OnStart then skips its own load and clears the flag,
		/// because the image path calls InitMessagesUI itself.
		/// </summary>
		private bool isStartedFromActivityResult;
		/// <summary>
		/// Remembers that the keyboard was already judged open, so the list reloads once per
		/// opening and not on every layout pass.
		/// </summary>
		private bool IsKeyboardOpened;

		/// <summary>
		/// The topic goes into Arguments rather than a field because Android keeps the arguments
		/// bundle when it recreates the fragment.
		/// </summary>
		public static ChatFrg getInstance(ChatTopic topic)
		{
			var mChatFrg = new ChatFrg();
			var bdl = new Bundle();
			bdl.PutString(MODEL_ID, Json.SerializeSimple(topic));
			mChatFrg.Arguments = bdl;

			return mChatFrg;
		}

		public override bool UserVisibleHint
		{
			get => base.UserVisibleHint;
			// When the fragment stops being visible, focus is dropped and the keyboard hidden. The
			// null check covers calls made before OnCreateView has found the input.
			set
			{
				base.UserVisibleHint = value;
				if (!value && InputText != null)
				{
					InputText.ClearFocus();
					var inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
					inputMethodManager?.HideSoftInputFromWindow(InputText.WindowToken, 0);
				}
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Without arguments the view model stays null, and InitMessagesUI later pops the
			// parent's back stack instead of showing a chat.
			if (Arguments != null)
			{
				ViewModel = new ChatListViewModel(
					BundleJsonHelper.
					ExtractObjectOrHandleNull<ChatTopic>(
					Arguments, MODEL_ID, this, false)
				);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.chat_frg, container, false);
			RootView = rootView;
			RecyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.messages_list);

			LayoutManager = new LinearLayoutManager(Activity);
			RecyclerView.SetLayoutManager(LayoutManager);
			RootView.FindViewById<TextView>(Resource.Id.floating_header_date_text).Visibility = ViewStates.Gone;
			SetUpButtons();
			SetUpEditText();
			AddScrollListener();
			return rootView;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			// The keyboard counts as open when the content view is shorter than the window root by
			// more than a quarter. For example, a root of 2000 and content of 1200 give a
			// difference of 800, which is above 500, so the list reloads and scrolls to the last
			// message.
			LayoutListener.OnLayoutChanged = () =>
			{
				if (!UserVisibleHint) return;

				View activityRootView = Activity.Window.DecorView.FindViewById(Android.Resource.Id.Content);
				int heightDiff = activityRootView.RootView.Height - activityRootView.Height;
				if (heightDiff > activityRootView.RootView.Height / 4)
				{
					if (IsKeyboardOpened) return;

					IsKeyboardOpened = true;
					ReloadData();
				}
				else
				{
					if (IsKeyboardOpened) IsKeyboardOpened = false;
				}
			};
		}

		public override async void OnStart()
		{
			base.OnStart();
			// The same LayoutListener instance is registered here and removed in OnPause, so
			// removal finds it.
			Activity.Window.DecorView
				        .FindViewById(Android.Resource.Id.Content)
				        .ViewTreeObserver.AddOnGlobalLayoutListener(LayoutListener);

			if (!isStartedFromActivityResult)
			{
				await InitMessagesUI();
			}
			else
			{
				isStartedFromActivityResult = false;
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			Activity.Window.DecorView
				        .FindViewById(Android.Resource.Id.Content)
				        .ViewTreeObserver.RemoveOnGlobalLayoutListener(LayoutListener);
		}

		/// <summary>
		/// The gallery result needs Ok and data. The camera result is accepted whenever the file
		/// chosen in PictureButtonPressed exists. The flag is set for either result.
		/// </summary>
		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			isStartedFromActivityResult = true;
			Android.Net.Uri imageUri = null;
			if (requestCode == PickImageId && resultCode == (int)Android.App.Result.Ok && data != null)
			{
				imageUri = data.Data;
			}
			else if (requestCode == TakeImageId && ImageCaptureInfo._file.Exists())
			{
				var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
				imageUri = Android.Net.Uri.FromFile(ImageCaptureInfo._file);
				mediaScanIntent.SetData(imageUri);
			}

			if (imageUri != null)
			{
				var loadingDialog = ProgressDialogFrg.PresentInFragment(this);
				// Decoding, rotating and compressing the bitmap runs off the UI thread; the
				// loading dialog stays up until the bytes exist. The activity is taken now, as the
				// user may leave the chat meanwhile.
				var activity = Activity;
				ThreadPool.QueueUserWorkItem(state =>
				{
					byte[] imageBytes = LoadByteArrayFromUri(imageUri, activity.ContentResolver);
					GC.Collect();

					activity.RunOnUiThread(async () =>
					{
						// A chat left meanwhile has no messages to add the image to.
						if (!IsAdded) { loadingDialog.DismissInFragment(this); return; }
						// Loads the chat here because OnStart skipped it. The dialog closes before
						// sending, so the outgoing image shows in the list at once.
						await InitMessagesUI();
						loadingDialog.DismissInFragment(this);
						await SendImage(imageBytes);
					});
				});
			}
		}

		/// <summary>
		/// Decodes a reduced bitmap bounded by 1024, rotates it as needed, compresses it to JPEG at
		/// quality 80 and recycles the bitmap after writing the stream.
		/// </summary>
		byte[] LoadByteArrayFromUri(Android.Net.Uri uri, ContentResolver contentResolver)
		{
			var bitmap = ImageLoader.LowResolutionBitmap(uri, contentResolver, 1024);
			var stream = new MemoryStream();
			var adaptedBitmap = ImageLoader.RotateImageIfNeeded(bitmap, uri);
			adaptedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
			adaptedBitmap.Recycle();
			return stream.ToArray();
		}

		/// <summary>
		/// The message is put on screen and scrolled to before the network call, then SendMessage
		/// reloads again once the view model has sent it.
		/// </summary>
		async Task SendText(string text)
		{
			var message = ViewModel.PresentTextMessageOnUI(text);
			ReloadData();
			await SendMessage(message);
		}

		async Task SendImage(byte[] image)
		{
			var message = ViewModel.PresentImageMessageOnUI(image);
			ReloadData();
			await SendMessage(message);
		}

		/// <summary>
		/// Any send failure is swallowed. A no-connection toast appears only when the parent
		/// fragment still has an activity.
		/// </summary>
		async Task SendMessage(Message message)
		{
			try
			{
				await ViewModel.SendMessage(message);
				ReloadData();
			}
			catch(Exception)
			{
				if (ParentFragment?.Activity != null)
				{
					Toast.MakeText(ParentFragment.Activity,
								   Chat.Registration.ErrorMessages.NoConnection,
								   ToastLength.Short).Show();
				}
			}
		}

		private async void SendButtonPressed(object sender, EventArgs args)
		{
			if (!string.IsNullOrEmpty(InputText.Text))
			{
				// The text is read before clearing the field. Clearing fires TextChanged, which
				// disables the send button.
				var text = InputText.Text;
				InputText.Text = string.Empty;
				await SendText(text);
			}
		}

		private void PictureButtonPressed(object sender, EventArgs args)
		{
			// The tapped index is compared with each item's position in this array. The camera
			// writes to a new uniquely named file whose path is kept in ImageCaptureInfo._file for
			// OnActivityResult.
			string[] items = { Chat.Actions.TakePhoto, Chat.Actions.Library };
			var dialog = new Android.App.AlertDialog.Builder(Context)
			.SetItems(items, (s, e) =>
			{
				if (e.Which == items.IndexOf(Chat.Actions.TakePhoto))
				{
					var intent = new Intent(MediaStore.ActionImageCapture);
					ImageCaptureInfo._file = new Java.IO.File(ImageCaptureInfo._dir, String.Format("myPhoto_{0}.jpg", Guid.NewGuid()));
					intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(ImageCaptureInfo._file));
					StartActivityForResult(intent, TakeImageId);
				}
				else if (e.Which == items.IndexOf(Chat.Actions.Library))
				{
					var intent = new Intent(Intent.ActionGetContent);
					intent.SetType("image/*");

					StartActivityForResult(
					Intent.CreateChooser(intent, Chat.Actions.Library), PickImageId);
				}
			})
			.Create();
			dialog.Show();
		}

		/// <summary>
		/// If either InitChat or FetchAsync throws, the parent's child back stack is popped,
		/// leaving the chat.
		/// </summary>
		private async Task ReinitChat()
		{
			try
			{
				await ViewModel?.InitChat();
				await ViewModel?.FetchAsync();
			}
			catch (Exception)
			{
				ParentFragment?.ChildFragmentManager?.PopBackStack();
			}
		}

		/// <summary>
		/// Builds a fresh adapter on every call and jumps to the last item without animation.
		/// Math.Max keeps the position at 0 for an empty list.
		/// </summary>
		private async Task InitMessagesUI()
		{
			if (ViewModel != null)
			{
				await ReinitChat();
				InitChatEvents();
				Adapter = new MessagesListAdapter(ViewModel, this);
				RecyclerView.SetAdapter(Adapter);
				Adapter.NotifyDataSetChanged();
				RecyclerView.ScrollToPosition(Math.Max(Adapter.ItemCount - 1, 0));
				ReloadHeader();
			}
			else
			{
				ParentFragment?.ChildFragmentManager?.PopBackStack();
			}
		}

		/// <summary>
		/// View model callbacks are routed through ReloadDataOnUiThread so the RecyclerView is
		/// touched only on the UI thread. OnStop clears them again.
		/// </summary>
		private void InitChatEvents()
		{
			ViewModel.InitChatEvents();
			ViewModel.InitTimer();
			ViewModel.NewMessage = ReloadDataOnUiThread;
			ViewModel.MessageChanged = ReloadDataOnUiThread;
			ViewModel.MessageDeleted = ReloadDataOnUiThread;
			ViewModel.ReloadUI = ReloadDataOnUiThread;
		}

		/// <summary>
		/// Uses the parent fragment's activity. Without a parent or activity the reload is skipped.
		/// </summary>
		private void ReloadDataOnUiThread()
		{
			ParentFragment?.Activity?.RunOnUiThread(() =>
			{
				ReloadData();
			});
		}

		/// <summary>
		/// Animated reloads smooth-scroll to the last item. Layout and focus changes pass false to
		/// jump there instead.
		/// </summary>
		private void ReloadData(bool animated = true)
		{
			if (Adapter != null)
			{
				Adapter.NotifyDataSetChanged();
				int lastPosition = Math.Max(Adapter.ItemCount - 1, 0);
				if (animated)
				{
					RecyclerView.SmoothScrollToPosition(lastPosition);
					return;
				}
				RecyclerView.ScrollToPosition(lastPosition);
			}
		}

		/// <summary>
		/// Undoes InitChatEvents so that no callback reaches a stopped fragment. The next OnStart
		/// rebuilds them through InitMessagesUI.
		/// </summary>
		public override void OnStop()
		{
			base.OnStop();
			if (ViewModel != null)
			{
				ViewModel.DisposeChatEvents();
				ViewModel.DisposeTimer();
				ViewModel.NewMessage = null;
				ViewModel.MessageChanged = null;
				ViewModel.MessageDeleted = null;
				ViewModel.ReloadUI = null;
			}
		}

		private void SetUpEditText()
		{
			InputText = RootView.FindViewById<EditText>(Resource.Id.chat_edit_message);
			InputTextLineCount = InputText.LineCount;
			// Reloads only when wrapping changes the number of lines. Whitespace-only text keeps
			// the send button disabled.
			InputText.TextChanged += (object sender, TextChangedEventArgs e) =>
			{
				if (InputTextLineCount != InputText.LineCount)
				{
					InputTextLineCount = InputText.LineCount;
					ReloadData(false);
				}

				SetSendButtonEnabled(!string.IsNullOrEmpty(InputText.Text.Trim()));
			};

			InputText.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
			{
				ReloadData(false);
			};
		}

		private void SetUpButtons()
		{
			SendButton = RootView.FindViewById<ImageButton>(Resource.Id.send_button);
			SendButton.Click += SendButtonPressed;
			SetSendButtonEnabled(false);

			ImageButton pictureButton = RootView.FindViewById<ImageButton>(Resource.Id.picture_button);
			pictureButton.Click += PictureButtonPressed;
		}

		/// <summary>
		/// A disabled button is drawn at half opacity.
		/// </summary>
		private void SetSendButtonEnabled(bool enabled)
		{
			SendButton.Enabled = enabled;
			SendButton.Alpha = SendButton.Enabled ? 1f : 0.5f;
		}

		/// <summary>
		/// Shows the day of the first visible message as a floating header.
		/// FindFirstVisibleItemPosition returns -1 when nothing is visible, and the header then
		/// stays hidden.
		/// </summary>
		private void ReloadHeader()
		{
			int firstItemPosition = ((LinearLayoutManager)LayoutManager).FindFirstVisibleItemPosition();
			var header = RootView.FindViewById<TextView>(Resource.Id.floating_header_date_text);
			header.Visibility = ViewStates.Gone;
			if (firstItemPosition <= ViewModel.ViewModels.Count && firstItemPosition >= 0)
			{
				if (ViewModel.ViewModels.Count > 0)
				{
					var item = ViewModel.ViewModels[firstItemPosition];
					header.Visibility = ViewStates.Visible;
					header.Text = item.DayMonth;
				}
			}
		}

		/// <summary>
		/// Every scroll step recomputes the header, so it follows the topmost visible message.
		/// </summary>
		private void AddScrollListener()
		{
			var listener = new OnScrollListener();
			listener.Scrolled += (object sender, EventArgs e) =>
			{
				ReloadHeader();
			};
			RecyclerView.AddOnScrollListener(listener);
		}

		private void ShowImagePreview(ChatMessageViewModel aViewModel)
		{
			if (aViewModel.IsPicture)
			{
				if(Activity != null)
				{
					var dialog = new ImagePreviewDialog(aViewModel);
					dialog.Show(Activity.SupportFragmentManager, null);
				}
			}
		}

		/// <summary>
		/// Reads items straight from the view model's ViewModels list. The view type is the item's
		/// ChatMessageType cast to int and cast back in OnCreateViewHolder.
		/// </summary>
		class MessagesListAdapter : RecyclerView.Adapter
		{
			Mobile.Chat.ChatListViewModel ViewModel;
			ChatFrg ChatFragment;

			public MessagesListAdapter(
			Mobile.Chat.ChatListViewModel viewModel, ChatFrg chatFragment)
			{
				ViewModel = viewModel;
				ChatFragment = chatFragment;
			}

			public override int ItemCount => ViewModel.ViewModels.Count;

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				// Holders implementing IViewModelView are filled from the item's view model. Only
				// picture items get a click listener, which opens the preview dialog.
				var viewModel = ViewModel.GetViewModel(ViewModel.ViewModels[position].IndexPath);
				Console.WriteLine(Convert.ToString(ViewModel.ViewModels[position].IndexPath.Section) + Convert.ToString(ViewModel.ViewModels[position].IndexPath.Row));
				(holder as IViewModelView<ChatMessageViewModel>)?.Reload(viewModel);
				if (viewModel.IsPicture)
				{
					var listener = new OnViewHolderClickListener();
					listener.Clicked += (object sender, EventArgs e) =>
					{
						ChatFragment.ShowImagePreview(viewModel);
					};
					holder.ItemView.SetOnClickListener(listener);
				}
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				return GetViewHolder(parent, (Mobile.ViewModel.ChatMessageType)viewType);
			}

			public override int GetItemViewType(int position)
			{
				return (int)ViewModel.ViewModels[position].MessageType;
			}

			/// <summary>
			/// Incoming text and incoming system messages share one layout. A type not listed here
			/// yields a null holder.
			/// </summary>
			private static RecyclerView.ViewHolder GetViewHolder(ViewGroup parent, Mobile.ViewModel.ChatMessageType viewType)
			{
				RecyclerView.ViewHolder holder = null;
				switch (viewType)
				{
					case ChatMessageType.IncomingMessage:
					case ChatMessageType.IncomingSystemMessage:
						holder = new IncomingMessageViewHolder
						(LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.incoming_message_row, parent, false));
						break;
					case ChatMessageType.OutgoingMessage:
						holder = new OutgoingMessageViewHolder
						(LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.outgoing_message_row, parent, false));
						break;
					case ChatMessageType.IncomingImage:
						holder = new IncomingImageMessageViewHolder
						(LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.incoming_image_row, parent, false));
						break;
					case ChatMessageType.OutgoingImage:
						holder = new OutgoingImageMessageViewHolder
						(LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.outgoing_image_row, parent, false));
						break;
					default:
						break;
				}
				return holder;
			}
		}

		/// <summary>
		/// Turns the Java click callback into a C# event for the adapter's lambda.
		/// </summary>
		protected class OnViewHolderClickListener : Java.Lang.Object, View.IOnClickListener
		{
			public event EventHandler Clicked;

			public void OnClick(View v)
			{
				this.Clicked?.Invoke(this, null);
			}
		}

		/// <summary>
		/// Turns RecyclerView scroll callbacks into a C# event used for the date header.
		/// </summary>
		protected class OnScrollListener : RecyclerView.OnScrollListener
		{
			public event EventHandler Scrolled;

			public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
			{
				base.OnScrolled(recyclerView, dx, dy);
				this.Scrolled.Invoke(this, null);
			}
		}

		/// <summary>
		/// Forwards global layout passes to the OnLayoutChanged action set in OnViewCreated.
		/// </summary>
		private class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			public Action OnLayoutChanged;
			public void OnGlobalLayout()
			{
				OnLayoutChanged?.Invoke();
			}
		}

		/// <summary>
		/// Created once per fragment so that OnStart and OnPause add and remove the same object.
		/// </summary>
		private OnGlobalLayoutListener LayoutListener = new OnGlobalLayoutListener();
	}
}
