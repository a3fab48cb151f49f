/*
 * Binds an incoming image message into a recycled row with a date header, time, light gray
 * background and image. The image is looked up in the shared ImageCacheHelper memory cache under a
 * key made from a direction prefix, the model string, the section and the row. On a miss it shows
 * a spinner, loads and downscales the bytes, caches the bitmap, and displays it only if the holder
 * still shows the same key.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Mobile.Interface;
using Mobile.ViewModel;
using Android.Widget;
using Android.Graphics;
using Android.Core.Sources.Utils;
using Android.Support.V4.Content;
using Android.OS;

namespace Android.Core
{
	public class IncomingImageMessageViewHolder : RecyclerView.ViewHolder, IViewModelView<ChatMessageViewModel>
	{
		/// <summary>
		/// Key of the message this holder is bound to now. The async load compares against it to
		/// tell whether the holder was recycled.
		/// </summary>
		private string currentKey;

		public IncomingImageMessageViewHolder(View itemView) : base(itemView)
		{
		}

		public void Reload(ChatMessageViewModel viewModel)
		{
			// The date header appears only when Row is 0, that is, on the first message of each
			// section.
			ItemView.FindViewById<CardView>(Resource.Id.header_date_cardView).Visibility = viewModel.IndexPath.Row == 0 ? ViewStates.Visible : ViewStates.Gone;
			ItemView.FindViewById<TextView>(Resource.Id.header_date_text).Text = viewModel.DayMonth;

			var progressBar = ItemView.FindViewById<ProgressBar>(Resource.Id.progressBar);
			progressBar.Visibility = ViewStates.Gone;

			ImageView messageImageView = ItemView.FindViewById<ImageView>(Resource.Id.message_imageview);
			// Clears the old image so a recycled holder does not briefly show the previous
			// message's picture.
			messageImageView.Drawable?.Dispose();
			messageImageView.SetImageBitmap(null);
			messageImageView.SetImageDrawable(null);
			ImageCacheHelper cache = ImageCacheHelper.GetInstance();
			// Example: model string "m", section 2 and row 5 give "incomingm25".
			string key = "incoming" + viewModel.Model?.ToString() + Convert.ToString(viewModel.IndexPath.Section) + Convert.ToString(viewModel.IndexPath.Row);
			currentKey = key;
			
			Bitmap cachedBitmap = cache.GetBitmapFromMemCache(key);
			if (cachedBitmap != null)
			{
				messageImageView.SetImageBitmap(cachedBitmap);
			}
			else
			{
				progressBar.Visibility = ViewStates.Visible;
				// Posted to the main looper so the bitmap and spinner are updated on the UI thread
				// after the await. If the holder is recycled before the load finishes, the image
				// is only cached and not shown.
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
							progressBar.Visibility = viewModel.IsSent ? ViewStates.Gone : ViewStates.Visible;
						}
					}
				});
			}
			ItemView.FindViewById<TextView>(Resource.Id.time_text).Text = viewModel.Time;

			var messageBackground = ItemView.FindViewById<LinearLayout>(Resource.Id.message_background);
			var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.chat_light_gray));
			messageBackground.SetBackgroundColor(color);
		}
	}
}
