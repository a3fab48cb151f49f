/*
 * A dialog showing the experience points earned in the last practice, with localized labels and an
 * OK button that closes it. The view is inflated in OnCreateView and wired up in OnViewCreated.
 * The points text is filled in later, after a new HomeViewModel finishes fetching, so the dialog
 * can appear before the number does.
 */
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Home;
using System;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Home.Widgets
{
    public class EarnedPointsDialog : DialogFragment
    {
        TextView points;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.points_earned_dialog, container, false);
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // The back key can close the dialog, but a touch outside it cannot; the title feature
            // is removed here, on the new dialog, before the view is attached.
            dialog.SetCancelable(true);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            points = view.FindViewById<TextView>(Resource.Id.experience_points_earned);

            var legendText = view.FindViewById<TextView>(Resource.Id.experience_points);
            var earnedLastPractice = view.FindViewById<TextView>(Resource.Id.earned_during_last_practice);
            var okButton = view.FindViewById<TextView>(Resource.Id.ok);

            LoadHomeViewModel();

            legendText.Text = Localized.Statistics.ExperiencePoints;
            earnedLastPractice.Text = Localized.Home.EarnedLastPractice;
            FontsUtil.applyCustomFont(okButton, FontsUtil.BaufraDemibold);
            // DismissAllowingStateLoss lets the tap close the dialog even after the host's state
            // has been saved.
            okButton.Click += (s, e) => DismissAllowingStateLoss();
            okButton.SetAllCaps(false);
            okButton.Text = Localized.Common.Button.Ok;
        }

        /// <summary>
        /// As an async void method it returns to OnViewCreated at the first await, and the caller
        /// cannot observe its completion or exceptions. The text is set only after FetchAsync
        /// completes, which is why the TextView is kept in a field.
        /// </summary>
        async void LoadHomeViewModel()
        {
            var mModel = new HomeViewModel();
            await mModel.FetchAsync();

            points.Text = mModel.LastEarnedExperiencePoints;
        }
    }
}
