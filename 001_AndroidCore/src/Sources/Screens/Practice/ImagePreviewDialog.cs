/*
 * Shows a chat message image full screen, decoded at reduced resolution to fit the screen.
 * OnViewCreated finds the image view, wires the close button and starts LoadImage. LoadImage asks
 * the message view model for the bytes, measures the screen, and lets the nested BitmapLoader pick
 * a sample size before decoding. The decoded bitmap is kept in mBitmap so the close handler can
 * detach it from the view and recycle it. The view model is not saved with fragment state, so a
 * recreated instance has none and dismisses itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;
using Android.Graphics;
using Java.IO;
using Android.Core.Sources.Widgets;
using Android.Support.V4.Content;
using Mobile.ViewModel;

namespace Android.Core.Sources.Screens.Practice
{
	public class ImagePreviewDialog : Android.Support.V4.App.DialogFragment
	{
		private ImageView mImageView;
		private ChatMessageViewModel mViewModel;
        /// <summary>
        /// Bitmap owned by this dialog; only Close_Click recycles it.
        /// </summary>
        private Bitmap mBitmap;

		public EventHandler OnShown;

		public ImagePreviewDialog()
		{
		}

		public ImagePreviewDialog(ChatMessageViewModel viewModel)
		{
			mViewModel = viewModel;
		}

		private async void LoadImage()
		{
			byte[] imageBytes = null;
			try
			{
				if (mViewModel == null)
				{
					Dismiss();
					return;
				}
				imageBytes = await mViewModel.LoadImage(false);
                int[] dims = Utils.Utils.GetScreenDimens(Activity);
				int reqWidth = dims[0];
				// The target box is the full screen width and 85% of the height. For example, a
				// 1080x1920 screen gives 1080x1632.
				int reqHeight = (int)(dims[1] * 0.85);
				mBitmap = BitmapLoader.loadBitmap(imageBytes, reqWidth, reqHeight);

				mImageView.SetImageBitmap(mBitmap);
                imageBytes = null;
			}
			catch (Exception x)
			{
				// The continuation can resume after the fragment is detached. Activity is then
				// null and no error dialog can be shown.
				if (Activity != null)
				{
					Utils.Utils.ShowExceptionHandledDlg(x, Activity);
				}
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetStyle(StyleNormal, Android.Resource.Style.ThemeBlackNoTitleBarFullscreen);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.image_preview, container, false);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			Dialog dialog = base.OnCreateDialog(savedInstanceState);
			dialog.SetCancelable(true);
			dialog.SetCanceledOnTouchOutside(false);
			dialog.RequestWindowFeature(1);
			return dialog;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            mImageView = (ImageView)view.FindViewById(Resource.Id.image_preview);

			view.FindViewById<ImageButton>(Resource.Id.ibCloseHint).Click += Close_Click;

			LoadImage();
		}

		private void Close_Click(object sender, EventArgs e)
		{
			Dismiss();
            // The view is cleared before recycling so it never draws a recycled bitmap.
            mImageView?.SetImageDrawable(null);
            mBitmap?.Recycle();
            mBitmap = null;
		}

		class BitmapLoader
		{
            /// <summary>
            /// Returns 1 when the image already fits both limits. Otherwise it returns the ratio of
            /// the image's shorter side to the matching required side, rounded. For example,
            /// 3000x4000 into 1080x1632: width is shorter, so round(3000/1080) = 3. A narrow image
            /// such as 400x3000 gives round(0.37) = 0, which BitmapFactory treats as 1.
            /// </summary>
            public static int getScale(int originalWidth, int originalHeight, int requiredWidth, int requiredHeight)
			{
                int scale = 1;
                if (originalWidth > requiredWidth || originalHeight > requiredHeight)
				{
                    if (originalWidth < originalHeight)
					{
                        scale = (int)Math.Round(originalWidth / (float)requiredWidth);
					}
					else
					{
                        scale = (int)Math.Round(originalHeight / (float)requiredHeight);
					}
                }
                return scale;
            }

            public static BitmapFactory.Options getOptions(byte[] data, int requiredWidth, int requiredHeight)
			{
                var options = new BitmapFactory.Options();
                // The first pass reads only the dimensions into OutWidth and OutHeight, without
                // allocating pixels. The flag is then cleared so the second decode in loadBitmap
                // does the full decode with the chosen sample size.
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
                options.InSampleSize = getScale(options.OutWidth, options.OutHeight, requiredWidth, requiredHeight);
                options.InJustDecodeBounds = false;
                return options;
            }

            public static Bitmap loadBitmap(byte[] data, int requiredWidth, int requiredHeight)
			{
                var options = getOptions(data, requiredWidth, requiredHeight);
                return BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
            }
        }
		
	}
}
