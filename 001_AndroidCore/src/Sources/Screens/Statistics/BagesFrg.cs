/*
 * Shows the six achievement badges on the statistics screen, each with a localized label, and
 * opens a detail dialog when one is tapped. InitViews sets the labels and starts
 * FetchListViewModel, which loads the badge list model and then wires each badge view by index.
 * One index from 0 to 5 ties together the model list, the rows of AllBadges and AllBadgesSmall,
 * the inactive fallbacks in getDefaultImageRes and the prefixes in GetAndroidImageResourceIndex,
 * so all of these must keep the same order. Within a row, a badge level from 1 to 5 selects the
 * image at position level minus one.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Utils;
using Mobile.Refactored;
using Android.Graphics;
using Mobile.Core.ViewModel.Statistics;

namespace Android.Core.Sources.Screens.Statistics
{
	public class BagesFrg : StatisticsFrgBase
	{
		/// <summary>
		/// Null until FetchListViewModel creates it. Tap handlers read from it, so they are
		/// attached only after the fetch completes.
		/// </summary>
		BadgesListViewModel viewModel;

		/// <summary>
		/// Full-size images for one badge kind, one per level from 1 to 5.
		/// </summary>
		static int[] BadgeImageResKP = new int[] { Resource.Drawable.badge_kpdaily1, Resource.Drawable.badge_kpdaily2, Resource.Drawable.badge_kpdaily3, Resource.Drawable.badge_kpdaily4, Resource.Drawable.badge_kpdaily5 };
		static int[] BadgeImageResConcentration = new int[] { Resource.Drawable.badge_concentration1, Resource.Drawable.badge_concentration2, Resource.Drawable.badge_concentration3, Resource.Drawable.badge_concentration4, Resource.Drawable.badge_concentration5 };
		static int[] BadgeImageResOnTarget = new int[] { Resource.Drawable.badge_ontarget1, Resource.Drawable.badge_ontarget2, Resource.Drawable.badge_ontarget3, Resource.Drawable.badge_ontarget4, Resource.Drawable.badge_ontarget5 };
		static int[] BadgeImageResAllDue = new int[] { Resource.Drawable.badge_alldone1, Resource.Drawable.badge_alldone2, Resource.Drawable.badge_alldone3, Resource.Drawable.badge_alldone4, Resource.Drawable.badge_alldone5 };
		static int[] BadgeImageResExtra = new int[] { Resource.Drawable.badge_extra1, Resource.Drawable.badge_extra2, Resource.Drawable.badge_extra3, Resource.Drawable.badge_extra4, Resource.Drawable.badge_extra5 };
		static int[] BadgeImageResDays = new int[] { Resource.Drawable.badge_5days1, Resource.Drawable.badge_5days2, Resource.Drawable.badge_5days3, Resource.Drawable.badge_5days4, Resource.Drawable.badge_5days5 };

		/// <summary>
		/// Rows follow the badge index order: 0 daily KP, 1 concentration, 2 on target, 3 all due,
		/// 4 extra, 5 days in a row.
		/// </summary>
		public static int[][] AllBadges = new int[][] { BadgeImageResKP, BadgeImageResConcentration, BadgeImageResOnTarget, BadgeImageResAllDue, BadgeImageResExtra, BadgeImageResDays };

		static int[] BadgeImageResKPSmall = new int[] { Resource.Drawable.badge_kpdaily1small, Resource.Drawable.badge_kpdaily2small, Resource.Drawable.badge_kpdaily3small, Resource.Drawable.badge_kpdaily4small, Resource.Drawable.badge_kpdaily5small };
		static int[] BadgeImageResConcentrationSmall = new int[] { Resource.Drawable.badge_concentration1small, Resource.Drawable.badge_concentration2small, Resource.Drawable.badge_concentration3small, Resource.Drawable.badge_concentration4small, Resource.Drawable.badge_concentration5small };
		static int[] BadgeImageResOnTargetSmall = new int[] { Resource.Drawable.badge_ontarget1small, Resource.Drawable.badge_ontarget2small, Resource.Drawable.badge_ontarget3small, Resource.Drawable.badge_ontarget4small, Resource.Drawable.badge_ontarget5small };
		static int[] BadgeImageResAllDueSmall = new int[] { Resource.Drawable.badge_alldone1small, Resource.Drawable.badge_alldone2small, Resource.Drawable.badge_alldone3small, Resource.Drawable.badge_alldone4small, Resource.Drawable.badge_alldone5small };
		static int[] BadgeImageResExtraSmall = new int[] { Resource.Drawable.badge_extra1small, Resource.Drawable.badge_extra2small, Resource.Drawable.badge_extra3small, Resource.Drawable.badge_extra4small, Resource.Drawable.badge_extra5small };
		static int[] BadgeImageResDaysSmall = new int[] { Resource.Drawable.badge_5days1small, Resource.Drawable.badge_5days2small, Resource.Drawable.badge_5days3small, Resource.Drawable.badge_5days4small, Resource.Drawable.badge_5days5small };

		/// <summary>
		/// Same row and level layout as AllBadges, holding the small variant of each image.
		/// </summary>
		public static int[][] AllBadgesSmall = new int[][] { BadgeImageResKPSmall, BadgeImageResConcentrationSmall, BadgeImageResOnTargetSmall, BadgeImageResAllDueSmall, BadgeImageResExtraSmall, BadgeImageResDaysSmall };

		public BagesFrg()
		{
		}

        /// <summary>
        /// async void started from InitViews. Badge views keep their layout images until the fetch
        /// finishes, then are updated in index order. viewModel.ViewModels must hold at least six
        /// entries, because indexes 0 to 5 are read.
        /// </summary>
        private async void FetchListViewModel(View rootView)
		{
			viewModel = new BadgesListViewModel();
			await viewModel.FetchAsync();

			initBadge(rootView, 0, Resource.Id.ivBadgeDailyKP);
			initBadge(rootView, 1, Resource.Id.ivBadgeConcentration);
			initBadge(rootView, 2, Resource.Id.ivBadgeOnTarget);
			initBadge(rootView, 3, Resource.Id.ivBadgeAllDue);
			initBadge(rootView, 4, Resource.Id.ivBadgeExtra);
			initBadge(rootView, 5, Resource.Id.ivBadgeDaysInRow);
		}

        /// <summary>
        /// A locked badge keeps the image the layout gives it. An unlocked one shows the full-size
        /// image for its level; for example, index 2 at level 3 shows badge_ontarget3. If the
        /// image's direct parent is a LinearLayout, that parent becomes the tap target and stores
        /// the index as a Java Integer tag.
        /// </summary>
        private void initBadge(View rootView, int modelIndex, int viewId)
        {
			ImageView imageView = rootView.FindViewById<ImageView>(viewId);
			BadgeViewModel model = viewModel.ViewModels[modelIndex];
			if(model.Unlocked)
			{
				imageView.SetImageResource(AllBadges[modelIndex][model.Level - 1]);
			}

            if(imageView.Parent is LinearLayout badgeParent)
			{
				badgeParent.Clickable = true;
				badgeParent.Click += ShowBadge_Click;
				badgeParent.Tag = new Java.Lang.Integer(modelIndex);
			}
        }

		private void ShowBadge_Click(object sender, EventArgs e)
		{
			// Reads back the index stored by initBadge. A view without an Integer tag is ignored.
			Java.Lang.Integer tag = (sender as View).Tag as Java.Lang.Integer;
			if(tag != null)
			{
				BadgeViewModel model = viewModel.ViewModels[tag.IntValue()];
				// A locked badge opens with the inactive image for its kind. BadgeInfoDialog
				// recognizes it by "inactive" in the resource name and shows it without animation.
				int imageResId = getDefaultImageRes(tag.IntValue());
				if (model.Unlocked)
				{
					imageResId = AllBadges[tag.IntValue()][model.Level - 1];
				}
				new BadgeInfoDialog(model, imageResId).Show(ChildFragmentManager, null);
			}
		}

		private int getDefaultImageRes(int badgeIndex)
		{
			switch (badgeIndex)
			{
				case 0:
					return Resource.Drawable.badge_inactive_kp;
				case 1:
					return Resource.Drawable.badge_inactive_concentration;
				case 2:
					return Resource.Drawable.badge_inactive_ontarget;
				case 3:
					return Resource.Drawable.badge_inactive_alldue;
				case 4:
					return Resource.Drawable.badge_inactive_extra;
				case 5:
					return Resource.Drawable.badge_inactive_days;
				// An unknown index falls back to the KP inactive image.
				default:
					return Resource.Drawable.badge_inactive_kp;
			}
		}

		/// <summary>
		/// Maps an image name prefix to the row index used by AllBadges, with case-sensitive
		/// matching. For example, a name starting with "sniper" gives 2, the on-target row. Returns
		/// -1 when no prefix matches.
		/// </summary>
		public static int GetAndroidImageResourceIndex(string imageName)
        {
			if(imageName.StartsWith("kpdaily"))
			{
				return 0;
			}
			else if(imageName.StartsWith("concentration"))
			{
				return 1;
			}
			else if(imageName.StartsWith("sniper"))
			{
				return 2;
			}
			else if(imageName.StartsWith("alldone"))
			{
				return 3;
			}
			else if(imageName.StartsWith("extra"))
			{
				return 4;
			}
			else if(imageName.StartsWith("5days"))
			{
				return 5;
			}
			return -1;			
		}

		protected override int GetRootViewId()
		{
			return Resource.Layout.statistics_badges;
		}

		/// <summary>
		/// Labels are set right away. Badge images and tap handling wait for FetchListViewModel to
		/// finish.
		/// </summary>
		protected override void InitViews(View view)
		{
			InitHeader(view.FindViewById<ViewGroup>(Resource.Id.statistic_header));

			var labelDaily = view.FindViewById<TextView>(Resource.Id.labelDaily);
			FontsUtil.applyCustomFont(labelDaily, FontsUtil.BaufraMedium);
			labelDaily.Text = Mobile.Tools.Localized.Profile.BadgeInfo.DailyXPIncrease;
			var labelConcentration = view.FindViewById<TextView>(Resource.Id.labelConcentration);
			FontsUtil.applyCustomFont(labelConcentration, FontsUtil.BaufraMedium);
			labelConcentration.Text = Mobile.Tools.Localized.Profile.BadgeInfo.Concentration;
			var labelOnTarget = view.FindViewById<TextView>(Resource.Id.labelOnTarget);
			FontsUtil.applyCustomFont(labelOnTarget, FontsUtil.BaufraMedium);
			labelOnTarget.Text = Mobile.Tools.Localized.Profile.BadgeInfo.OnTarget;
			var labelAllDueItems = view.FindViewById<TextView>(Resource.Id.labelAllDueItems);
			FontsUtil.applyCustomFont(labelAllDueItems, FontsUtil.BaufraMedium);
			labelAllDueItems.Text = Mobile.Tools.Localized.Profile.BadgeInfo.AllDue;
			var labelExtraMile = view.FindViewById<TextView>(Resource.Id.labelExtraMile);
			FontsUtil.applyCustomFont(labelExtraMile, FontsUtil.BaufraMedium);
			labelExtraMile.Text = Mobile.Tools.Localized.Profile.BadgeInfo.ExtraMile;
			var labelDaysInRow = view.FindViewById<TextView>(Resource.Id.labelDaysInRow);
			FontsUtil.applyCustomFont(labelDaysInRow, FontsUtil.BaufraMedium);
			labelDaysInRow.Text = Mobile.Tools.Localized.Profile.BadgeInfo.DaysInARow;

			FetchListViewModel(view);
		}

		/// <summary>
		/// A change of chart period leaves the badges untouched.
		/// </summary>
		protected override void ReloadChart(ChartDataPeriod chartDataPeriod)
		{
		}

		protected override string GetHeaderTitle()
		{
			return Mobile.Tools.Localized.Profile.BadgeInfo.MyAchievements;
		}
	}
}
