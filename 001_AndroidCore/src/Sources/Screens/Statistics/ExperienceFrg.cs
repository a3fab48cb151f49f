/*
 * Fills the experience page of the statistics screens on top of StatsWithPointsBarBaseFrg. Most
 * overrides feed the base class values read from an ExperienceViewModel created in OnCreate: point
 * totals, level labels and the average increase text. OnCreate also sets the base flag for the
 * level progress bar. InitProgressBar fills that bar: a colored bar, a triangle pointer and a text
 * pointer all set to the same percentage, plus a two-colored minimum caption and a maximum
 * caption. Each override casts the base viewModel field back to ExperienceViewModel, so that field
 * must not hold another type.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Mobile.Refactored;
using Android.Content.Res;
using Android.Core.Sources.Models;
using Android.Util;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Java.Lang;
using Android.Text;
using OxyPlot.Series;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;

namespace Android.Core.Sources.Screens.Statistics
{
	public class ExperienceFrg : StatsWithPointsBarBaseFrg
	{
		private TextView progressbarTextLeft;
		private TextView progressbarTextRight;
		private ProgressBar progressBar;
		private ProgressSeekBar progressPointer;
		private ProgressSeekBar progressPointerText;

		/// <summary>
		/// Created in OnCreate on the thread running it, so posted work runs on that thread's
		/// looper.
		/// </summary>
		private Handler mHandler;

		public ExperienceFrg()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Must be assigned before the base class calls any override that casts viewModel.
			viewModel = new ExperienceViewModel();
			isLevelProgressBarVisible = true;

			mHandler = new Handler();
		}

		protected override string GetValueTypeLabel()
		{
			return StatisticsBottomTab.GetTitleString(StatisticsBottomTab.TabId.EXPERIENCE);
		}

		protected override int GetTopbarIconRes()
		{
			return Resource.Drawable.experience;
		}

		protected override int GetPageIndex()
		{
			return 0;
		}

		protected override int GetPointsTop()
		{
			return ((ExperienceViewModel)viewModel).ExperiencePoints;
		}

		protected override string GetPointsBottom()
		{
			return ((ExperienceViewModel)viewModel).AverageExperiencePointsPerDayString;
		}

        protected override async System.Threading.Tasks.Task FetchData()
        {
            await ((ExperienceViewModel)viewModel).FetchData();
        }

		protected override System.Collections.Generic.List<LevelLabelItem> GetLevelLabelItems()
		{
			return ((ExperienceViewModel)viewModel).LevelLabelItems;
		}

		protected override string GetAverageIncreaseString()
		{
			return ((ExperienceViewModel)viewModel).AverageVelocityText;
		}

		protected override void InitProgressBar(View rootView)
		{
			rootView.FindViewById<LinearLayout>(Resource.Id.progress_bar_layout).Visibility = ViewStates.Visible;

			progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progress_bar);
			progressBar.ProgressDrawable.SetColorFilter(Resources.GetColor(Resource.Color.statistic_primary_color), PorterDuff.Mode.SrcIn);

			progressPointer = rootView.FindViewById<ProgressSeekBar>(Resource.Id.level_seek_bar);
			var thumb = ImageUtils.GetDrawableById(Resource.Drawable.triangle_small, rootView.Context);
			progressPointer.SetThumb(thumb);
			progressPointer.Enabled = false;
			progressPointer.SetTextEnabled(false);

			progressPointerText = rootView.FindViewById<ProgressSeekBar>(Resource.Id.level_seek_bar_text);
			progressPointerText.Enabled = false;
			progressPointerText.SetFont(FontsUtil.BaufraDemibold);

			progressbarTextLeft = rootView.FindViewById<TextView>(Resource.Id.progress_text_left);
			progressbarTextRight = rootView.FindViewById<TextView>(Resource.Id.progress_text_right);

			// Converts the fraction to a 0–100 percentage. For example, 0.427 becomes 42.7 and is
			// truncated to 42 when applied.
			var currentProgress = ((ExperienceViewModel)viewModel).ExperiencePointsProgress * 100;
            // The values are applied in a later handler message, not immediately. All three views
            // share Max 100, so the bar and both pointers line up at the same position.
            mHandler.Post(() =>
            {
                progressBar.Max = 100;
                progressBar.Progress = (int)currentProgress;

                progressPointer.Max = 100;
                progressPointer.Progress = (int)currentProgress;

                progressPointerText.Max = 100;
                progressPointerText.Progress = (int)currentProgress;
            });
			progressBar.Invalidate();
			progressPointer.Invalidate();
			progressPointerText.Invalidate();

			SpannableStringBuilder builder = new SpannableStringBuilder();
			// The minimum caption may span several lines, split on the newline character. The
			// first line gets the primary statistics color and each later line bronze. Every line,
			// the last one included, is followed by a newline.
			string[] tempStr = ((ExperienceViewModel)viewModel).MinExperiencePointsString.Split(Convert.ToChar(System.Environment.NewLine));
			for (int i = 0; i < tempStr.Length; i++)
			{
				builder
					.Append(FontsUtil.getFontStyledString(tempStr[i], FontsUtil.BaufraRegular, Activity.Resources.GetColor(i == 0 ? Resource.Color.statistic_primary_color : Resource.Color.bronze_middle), 0))
					.Append(Convert.ToChar(System.Environment.NewLine));
			}
			progressbarTextLeft.TextFormatted = builder;
			FontsUtil.ApplyFontSize(progressbarTextLeft, Resource.Dimension.base12_text);

			progressbarTextRight.Text = ((ExperienceViewModel)viewModel).MaxExperiencePointsString;
			FontsUtil.applyCustomFont(progressbarTextRight, FontsUtil.BaufraRegular, Activity.Resources.GetColor(Resource.Color.bronze_middle));
			FontsUtil.ApplyFontSize(progressbarTextRight, Resource.Dimension.base12_text);
		}

		/// <summary>
		/// This page supplies no target line points.
		/// </summary>
		protected override System.Collections.Generic.List<float> GetTargetLinePoints()
		{
			return null;
		}

		protected override string GetHeaderTitle()
		{
			return Mobile.Tools.Localized.Statistics.ExperienceLabel;
		}
	}
}
