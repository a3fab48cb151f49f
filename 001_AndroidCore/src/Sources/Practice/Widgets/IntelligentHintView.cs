/*
 * Renders one hint row: a tinted background, a message on its own coloured backing, an optional
 * left image and a feedback button. InitializeViews finds and wires these views once, during
 * construction. ReloadData then refills and recolours them from an IntelligentHintViewModel, and
 * it can be called again for each new hint. A tap on the button does nothing but forward to
 * OnFeedbackPressed, which the feedback view sets on every reload.
 */
using System;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Mobile.Practice;
using Mobile.Tools;

namespace Android.Core.Sources.Practice.Widgets {
	public class IntelligentHintView: LinearLayout {

		public Action OnFeedbackPressed;

		Context mContext;
		private TextView DescriptionTextView;
		private ImageView LeftImageView;
		private LinearLayout MessageBackgroudView;
		private Button FeedbackButton;

		public IntelligentHintView(Context context): base(context) {
			Initialize(context);
		}

		public IntelligentHintView(Context context, IAttributeSet attrs): base(context, attrs) {
			Initialize(context);
		}

		public IntelligentHintView(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle) {
			Initialize(context);
		}

		void Initialize(Context context) {
			LayoutInflater inflater = LayoutInflater.From(context);
			inflater.Inflate(Resource.Layout.IntelligentHintView, this, true);
			mContext = context;
			InitializeViews();
		}

		void InitializeViews() {
			DescriptionTextView = FindViewById<TextView>(Resource.Id.messageTextView);
			FontsUtil.applyCustomFont(DescriptionTextView, FontsUtil.BaufraMedium);
			LeftImageView = FindViewById<ImageView>(Resource.Id.leftImageView); 
			MessageBackgroudView = FindViewById<LinearLayout>(Resource.Id.messageBackgroundView);
			FeedbackButton = FindViewById<Button>(Resource.Id.feedbackButton);
			FeedbackButton.Text = Localized.Practice.FeedbackHintButton;
			// The button text is set in raw pixels at 80% of the hint text dimension; a 20px
			// dimension, for example, gives 16px.
			FeedbackButton.SetTextSize(ComplexUnitType.Px, Resources.GetDimensionPixelSize(Resource.Dimension.intelligenthint_text_size) * 0.8f);
			FontsUtil.applyCustomFont(FeedbackButton, FontsUtil.BaufraMedium);
			FeedbackButton.Click += FeedbackButtonPressed;
		}

		public void ReloadData(IntelligentHintViewModel viewModel) {
			Background = new ColorDrawable(viewModel.BackgroundColor.ToAndroidColor());
			DescriptionTextView.Text = viewModel.Text;
			FontsUtil.SetGapDefinitionPracticeValueFontSize(DescriptionTextView);
			DescriptionTextView.SetTextColor(viewModel.MessageTextColor.ToAndroidColor());
			MessageBackgroudView.SetBackgroundColor(viewModel.MessageBackgroundColor.ToAndroidColor());
			// A null or empty image path hides the image with Gone, so the message gets the freed
			// width; only a non-empty path goes on to load a bitmap.
			LeftImageView.Visibility = string.IsNullOrEmpty(viewModel.ImagePath.Path) ? ViewStates.Gone : ViewStates.Visible;
			if (!string.IsNullOrEmpty(viewModel.ImagePath.Path)) {
				ImageUtils.SetAdjustedBitmap(LeftImageView, viewModel.ImagePath.Path, false);
			}
		}

		private void FeedbackButtonPressed(object sender, EventArgs args ) {
			OnFeedbackPressed?.Invoke();
		}
	}
}
