/*
 * Provides a compound layout that inflates a progress bar with a text label and shows progress
 * through a card set. The bar's maximum and progress are both multiplied by 100, and each change
 * of card is animated over 400 ms from the current progress. The bar uses a layer drawable whose
 * progress and background layers are tinted with app colors during Init, and the color setters can
 * retint those same layers later.
 */
using System;
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Mobile.Tools;
using AndroidColor = Android.Graphics.Color;
using AndroidResource = Android.Core.Resource;
using Android.Core.Sources.Utils;
using static Android.Core.Sources.Utils.AnimationsUtils;
using Android.Support.V4.Content;

namespace Android.Core.Sources.Widgets
{
    public class LearnProgressWidget : LinearLayout
    {
        /// <summary>
        /// Scale applied to both the maximum and the progress value. For example, 20 cards give a
        /// maximum of 2000 and card 5 a target of 500, which is 25 percent.
        /// </summary>
        private const int MULTIPLIER = 100;

        private ProgressBar mProgressBar;
        private TextView mProgressText;
        private int mTotalCardsCount;
        private LayerDrawable ProgressBarDrawable;
        private Drawable ProgressDrawable;
        private Drawable TrackDrawable;

        public LearnProgressWidget(Context context) : base(context)
        {
            Init();
        }

        public LearnProgressWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public LearnProgressWidget(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        public void SetProgressColor(Color color)
        {
            ProgressDrawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
        }

        public void SetTrackColor(Color color)
        {
            TrackDrawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
        }

        public void SetProgressText(string text, bool spanNotNeeded = false)
        {
            mProgressText.Visibility = ViewStates.Gone;
        }

        public void SetCardsCount(int cardsCount)
        {
            mTotalCardsCount = cardsCount;
            mProgressBar.Max = cardsCount * MULTIPLIER;
        }

        /// <summary>
        /// Updates the maximum and then starts a ProgressBarAnimation from the bar's present
        /// progress to curCard times 100. Calling it again while an animation runs starts from
        /// whatever progress the bar holds at that moment.
        /// </summary>
        public void SetCardProgress(int totalCards, int curCard)
        {
            mTotalCardsCount = totalCards;
            mProgressBar.Max = mTotalCardsCount * MULTIPLIER;
            var animation = new ProgressBarAnimation(mProgressBar, mProgressBar.Progress, curCard * MULTIPLIER);
            animation.Duration = 400;
            mProgressBar.StartAnimation(animation);
        }

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(AndroidResource.Layout.learn_progress_widget, this, true);
            mProgressBar = FindViewById<ProgressBar>(AndroidResource.Id.progress_bar);
            mProgressText = FindViewById<TextView>(AndroidResource.Id.progress_text);
            mProgressText.SetTextColor(Resources.GetColor(AndroidResource.Color.grey));
            FontsUtil.applyCustomFont(mProgressText, FontsUtil.BaufraMedium);

            // The drawable is loaded here rather than taken from the bar, then tinted, then
            // assigned, so the tinted layers are the ones the bar draws.
            ProgressBarDrawable = (LayerDrawable)ContextCompat.GetDrawable(Context,AndroidResource.Drawable.progress_bar);
            ProgressDrawable = ProgressBarDrawable.FindDrawableByLayerId(Android.Resource.Id.Progress);
            TrackDrawable = ProgressBarDrawable.FindDrawableByLayerId(Android.Resource.Id.Background);
            // SrcIn keeps each layer's shape and replaces its color with the given one; the
            // progress layer takes the practice tint and the track takes the settings background
            // color.
            SetProgressColor(Mobile.Tools.Application.Current.Colors.PracticeProgressTintColor.ToAndroidColor());
            SetTrackColor(Mobile.Tools.Colors.Settings.BackgroundColor.ToAndroidColor());
            mProgressBar.ProgressDrawable = ProgressBarDrawable;
        }

        /// <summary>
        /// Colors the text from its start up to, but not including, the first slash; for example,
        /// in "3/20" only "3" gets the blue span.
        /// </summary>
        private void SpannifyProgresssText(string text)
        {
            var cardSlashIndex = text.IndexOf("/", StringComparison.Ordinal);
            var spannable = new SpannableString(text);
            spannable.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.primary_blue)), 0, cardSlashIndex, SpanTypes.ExclusiveInclusive);
            mProgressText.TextFormatted = spannable;
        }
    }
}
