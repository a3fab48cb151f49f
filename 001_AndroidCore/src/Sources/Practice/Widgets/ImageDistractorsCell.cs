/*
 * A grid cell that shows a downloaded picture with a caption. It recolours its border and text to
 * show a neutral, wrong or correct state. Construction inflates the cell layout and wires the
 * child views. SetImage resolves the picture path asynchronously, then sets the bitmap on the
 * synchronization context current at the call, and the loading overlay is hidden when that
 * finishes. Each colour method rebuilds the background with a different stroke, sets a text colour
 * list and decides on the info button, which also needs SingleWord. Tapping the info button asks
 * the hosting PracticeActivity to open the sense for the caption text.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Threading.Tasks;
using Mobile.Tools;
using MobileBackend.Common;
using System.Linq;
using Android.Core.Sources.Utils;
using Android.Views;
using Android.Core.Sources.Screens.Dictionary;
using R = Android.Resource;
using Color = Android.Graphics.Color;

namespace Android.Core.Sources.Practice.Widgets
{
    public class ImageDistractorsCell : RelativeLayout
    {
        private Context mContext;
        private TextView ButtonTextView;
        private ImageView ImageView;
        private FrameLayout ProgressBar;
        private ImageButton InfoButton;

        /// <summary>
        /// Both values go to GradientDrawable in pixels.
        /// </summary>
        private const int cornerRadius = 16;
        private const int strokeWidth = 5;
        public static int Spacing;

        public string Text
        {
            get => ButtonTextView.Text;
            set => ButtonTextView.Text = value;
        }

        public bool SingleWord { get; set; }

        public ImageDistractorsCell(Context context) : base(context)
        {
            Initialize(context);
        }

        public ImageDistractorsCell(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public ImageDistractorsCell(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// All three constructors route here. The layout is inflated with this cell as parent and
        /// attached, so the FindViewById calls in InitializeViews find its children.
        /// </summary>
        private void Initialize(Context context)
        {
            mContext = context;
            LayoutInflater.From(context).Inflate(Resource.Layout.image_distractors_view, this, true);
            InitializeViews();
        }

        private void InitializeViews()
        {
            InfoButton = FindViewById<ImageButton>(Resource.Id.info_button);
            InfoButton.Click += InfoButton_Click;
            ProgressBar = FindViewById<FrameLayout>(Resource.Id.progressBar);
            ButtonTextView = FindViewById<TextView>(Resource.Id.inner_button);
            ImageView = FindViewById<ImageView>(Resource.Id.imageView);
            TapWordController.MarkAsTapIgnored(ButtonTextView);
            ButtonTextView.applyCustomFont(FontsUtil.BaufraDemibold);
            SetImageDistractorStartColor();
        }
        /// <summary>
        /// When start is true the stroke is transparent whatever correct is. Otherwise correct
        /// picks the green stroke and false picks the red one. The inner gradient is mutated first,
        /// so its radius and stroke are not shared with other uses of the same resource drawable.
        /// </summary>
        public void AddLinearHorizontalGradient(bool start, bool correct)
        {
            var layerList = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.image_distractors_cell, mContext);
            var gb = (GradientDrawable)layerList.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();
            gb.SetCornerRadius(cornerRadius);
            gb.SetStroke(strokeWidth, start ? Color.Transparent : correct? Mobile.Tools.Color.ChartGreen().ToAndroidColor(): Mobile.Tools.Color.RedLight().ToAndroidColor());

            var sld = new StateListDrawable();
            // One layer list serves every state. The wildcard entry is added first and matches any
            // state, so the background looks the same pressed or not.
            sld.AddState(StateSet.WildCard.ToArray(), layerList);
            sld.AddState(new[] { R.Attribute.StateSelected, R.Attribute.StatePressed, R.Attribute.StateFocused }, layerList);
            Background = sld;

            // Each colour method in this class replaces this white with its own colour list right
            // after the call.
            ButtonTextView.SetTextColor(Color.White);
        }

        /// <summary>
        /// The cast assumes the cell's context is a PracticeActivity. With any other context the
        /// cast gives null and the call throws.
        /// </summary>
        private async void InfoButton_Click(object sender, EventArgs e)
        {
            await (mContext as PracticeActivity).OpenWrongOptionSense(Text);
        }

        /// <summary>
        /// Returns the local path from MobileResourceDownload.GetPicture, or null if that call
        /// throws.
        /// </summary>
        private async Task<string> GetImagePath(string imFilePath)
        {
            string path = "";
            try
            {
                path =  await MobileResourceDownload.GetPicture(imFilePath);
            }
            catch (Exception)
            {
                return null;
            }

            return path;
        }

        /// <summary>
        /// Neutral state: the loading overlay is shown again, the stroke is transparent, the text
        /// is brown both pressed and unpressed, and the info button is hidden.
        /// </summary>
        public void SetImageDistractorStartColor()
        {
            ProgressBar.Visibility = ViewStates.Visible;
            AddLinearHorizontalGradient(true, false);
            var csl = new ColorStateList(new[]
            {
                new[]{R.Attribute.StatePressed},
                StateSet.WildCard.ToArray()
            }, new int[] {
                Colors.Brown.ToAndroidColor(),
                Colors.Brown.ToAndroidColor()
            });

            ButtonTextView.SetTextColor(csl);
            SetInfoButtonVisibility(false);
        }
        /// <summary>
        /// Wrong state: red stroke and red text. The info button is requested visible but only
        /// appears when SingleWord is true.
        /// </summary>
        public void SetImageDistractorWrongColor()
        {
            AddLinearHorizontalGradient(false, false);
            var csl = new ColorStateList(new[]
            {
                new[]{R.Attribute.StatePressed},
                StateSet.WildCard.ToArray()
            }, new int[] {
                Colors.Practice.ChosenWordFontRed.ToAndroidColor(),
                Colors.Practice.ChosenWordFontRed.ToAndroidColor()
            });

            ButtonTextView.SetTextColor(csl);
            SetInfoButtonVisibility(true);
        }
        /// <summary>
        /// Correct state: green stroke and green text, with the info button hidden.
        /// </summary>
        public void SetImageDistractorCorrectColor()
        {
            AddLinearHorizontalGradient(false, true);
            var csl = new ColorStateList(new[]
            {
                new[]{R.Attribute.StatePressed},
                StateSet.WildCard.ToArray()
            }, new int[] {
                Colors.Practice.ChosenWordFontGreen.ToAndroidColor(),
                Colors.Practice.ChosenWordFontGreen.ToAndroidColor()
            });

            ButtonTextView.SetTextColor(csl);
            SetInfoButtonVisibility(false);
        }

        /// <summary>
        /// The continuation is scheduled on the synchronization context captured at the call, so
        /// SetImage must be called on a thread that has one, normally the UI thread.
        /// </summary>
        public void SetImage(string imFilePath)
        {
            GetImagePath(imFilePath).ContinueWith(arg =>
            {
                // arg is the completed task itself. Its Result is the path from GetImagePath,
                // which is null after a failed download.
                if (arg != null)
                {
                    ImageView.Visibility = ViewStates.Visible;
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(ImageView, arg.Result, true, true, () =>
                    {
                        ProgressBar.Visibility = ViewStates.Gone;
                    });

                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Visible only when both visible and SingleWord are true. For example, visible true with
        /// SingleWord false gives Gone.
        /// </summary>
        public void SetInfoButtonVisibility(bool visible)
        {
            InfoButton.Visibility = visible && SingleWord ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// When the cell leaves the window, takes the bitmap from the image view's background,
        /// clears the image source and recycles that bitmap. Nothing is recycled when the
        /// background is not a BitmapDrawable.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            var image = (ImageView.Background as BitmapDrawable)?.Bitmap;
            ImageView.SetImageBitmap(null);
            ImageView.SetImageBitmap(null); 
            image?.Recycle();
        }
    }
}
