/*
 * Binds an outgoing image message the same way as the incoming image holder, but uses an
 * "outgoing" key prefix and a light blue background. On a cache miss it shows a spinner, loads the
 * bytes, downscales them, caches the bitmap, and displays it only while the holder's current key
 * still matches. SetupStatus then hides all retry and delivery-failure views.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Mobile.Interface;
using Mobile.ViewModel;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.OS;
using Android.Core.Sources.Utils;

namespace Android.Core
{
	public class OutgoingImageMessageViewHolder : RecyclerView.ViewHolder, IViewModelView<ChatMessageViewModel>
	{
		/// <summary>
		/// Compared with the captured key after the async load so that a recycled holder is not
		/// given another message's image.
		/// </summary>
		private string currentKey;

		public OutgoingImageMessageViewHolder(View itemView) : base(itemView)
		{
		}

		public void Reload(ChatMessageViewModel viewModel)
		{
			ItemView.FindViewById<CardView>(Resource.Id.header_date_cardView).Visibility = viewModel.IndexPath.Row == 0 ? ViewStates.Visible : ViewStates.Gone;
			ItemView.FindViewById<TextView>(Resource.Id.header_date_text).Text = viewModel.DayMonth;

			var progressBar = ItemView.FindViewById<ProgressBar>(Resource.Id.progressBar);
			progressBar.Visibility = ViewStates.Gone;

			ImageView messageImageView = ItemView.FindViewById<ImageView>(Resource.Id.message_imageview);
			messageImageView.Drawable?.Dispose();
			messageImageView.SetImageBitmap(null);
			messageImageView.SetImageDrawable(null);
			ImageCacheHelper cache = ImageCacheHelper.GetInstance();
			// Example: model string "m", section 0 and row 3 give "outgoingm03", which is separate
			// from the incoming key for the same message.
			string key = "outgoing" + viewModel.Model?.ToString() + Convert.ToString(viewModel.IndexPath.Section) + Convert.ToString(viewModel.IndexPath.Row);
			currentKey = key;
			
			Bitmap cachedBitmap = cache.GetBitmapFromMemCache(key);
			if (cachedBitmap != null)
			{
				messageImageView.SetImageBitmap(cachedBitmap);
			}
			else
			{
				// The spinner covers the wait for the load. A cached image skips it.
				progressBar.Visibility = ViewStates.Visible;
				new Handler(Looper.MainLooper).Post(async () =>
				{
					byte[] decodedString = await viewModel.LoadImage(true);
					if (decodedString != null)
					{
						var bmp = ImageLoader.LowResolutionBitmap(decodedString, 300);
						cache.AddBitmapToMemoryCache(key, bmp);
						if (currentKey == key)
						{
							messageImageView.SetImageBitmap(bmp);
							// After a successful load, the spinner stays visible while the message
							// is not yet sent.
							progressBar.Visibility = viewModel.IsSent ? ViewStates.Gone : ViewStates.Visible;
						}
					}
				});
			}
			ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_time_text).Text = viewModel.Time;


			var messageBackground = ItemView.FindViewById<LinearLayout>(Resource.Id.message_background);
			var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.chat_light_blue));
			messageBackground.SetBackgroundColor(color);
			SetupStatus(viewModel);
		}

		/// <summary>
		/// Hides the retry icon and the retry text. The not-delivered text copies the icon's Gone,
		/// so all three are always hidden.
		/// </summary>
		private void SetupStatus(ChatMessageViewModel viewModel)
		{
			var retryIcon = ItemView.FindViewById<ImageView>(Resource.Id.outgoing_message_retry_icon);
			var retryText = ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_retry_text);
			var notDeliveredText = ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_not_delivered_text);

			retryIcon.Visibility = ViewStates.Gone;
			retryText.Visibility = ViewStates.Gone;
			notDeliveredText.Visibility = retryIcon.Visibility;
		}
	}
}
