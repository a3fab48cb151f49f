/*
 * Shows a full-screen dialog with one hint image, taken either from a file path or from the path
 * of a file that a task yields. OnViewCreated finds the image view, wires the close button and
 * starts LoadImage. LoadImage works out the path and hands it to ImageUtils; if neither source is
 * set, the dialog dismisses itself. The resolved path goes into the saved state and is read back
 * in OnCreate, so a dialog rebuilt through the parameterless constructor can still show the image.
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
using System.Threading.Tasks;
using Android.Graphics;
using Java.IO;
using Android.Core.Sources.Widgets;
using Android.Support.V4.Content;

namespace Android.Core.Sources.Screens.Practice
{
    public class ImageHintDialog : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Pending file source, read only when mImageHintPath is empty.
        /// </summary>
        private Task<Mobile.Tools.File> mImageHint;
        /// <summary>
        /// Path that LoadImage shows. Once the task completes its path is cached here, which lets
        /// OnSaveInstanceState carry it across recreation.
        /// </summary>
        private string mImageHintPath;
        private ImageView ivHintImage;
        
        public EventHandler OnUseHint;
        public EventHandler OnShown;
        
        public ImageHintDialog(Task<Mobile.Tools.File> image)
        {
            this.mImageHint = image;
        }

        public ImageHintDialog(string image)
        {
            this.mImageHintPath = image;
        }

        /// <summary>
        /// Used when the framework recreates the fragment. Both sources are then empty until
        /// OnCreate restores the saved path.
        /// </summary>
        public ImageHintDialog()
        {
        }

        /// <summary>
        /// async void started from OnViewCreated without being awaited, so any failure, a faulted
        /// task included, is caught here and reported through the exception dialog instead of
        /// escaping. It needs ivHintImage to be assigned already.
        /// </summary>
        private async void LoadImage()
        {
            try {
                if (string.IsNullOrEmpty (mImageHintPath))
                {
                    if (mImageHint == null)
                    {
                        Dismiss();
                        return;
                    }
                    await mImageHint;
                    mImageHintPath = mImageHint.Result.Path;
                }
                ImageUtils.SetAdjustedBitmapFromFileOrFromCache(ivHintImage, mImageHintPath, true);
            } catch (Exception x) {
                Utils.Utils.ShowExceptionHandledDlg (x, Activity);
            }

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A path given to the constructor wins; the saved one is used only when none was
            // given. If the task had not finished when state was saved, the stored path is null,
            // the recreated dialog has no source, and LoadImage dismisses it.
            if (savedInstanceState != null && string.IsNullOrEmpty(mImageHintPath))
                mImageHintPath = savedInstanceState.GetString("image_hint_path");
            SetStyle(StyleNormal, Android.Resource.Style.ThemeBlackNoTitleBarFullscreen);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("image_hint_path", mImageHintPath);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.hint_image, container, false);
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

            ivHintImage = (ImageView)view.FindViewById(Resource.Id.ivHintImage);

            view.FindViewById<ImageButton>(Resource.Id.ibCloseHint).Click += CloseHint_Click;

            // Called after ivHintImage is found, because LoadImage writes into it.
            LoadImage();
        }

        private void CloseHint_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (ivHintImage != null)
            {
                var bitmap = ((BitmapDrawable)ivHintImage.Background)?.Bitmap;
                ivHintImage.SetImageBitmap(null);
                ivHintImage.SetImageBitmap(null);
                bitmap?.Recycle();
            }
        }
    }
}
