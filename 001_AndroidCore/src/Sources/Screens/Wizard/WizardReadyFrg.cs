/*
 * Final setup screen, which shows a completion message with two buttons while the navigation bar
 * is hidden and Back does nothing. Explore starts the main activity as the root of a new task. The
 * practice handler is an empty virtual method that subclasses can fill.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Interop;
using Mobile.Core.ViewModel.Home;

namespace Android.Core.Sources.Screens.Wizard
{
    public class WizardReadyFrg : FragmentDisp
    {
		readonly int cornerRad = 4;

		public WizardReadyFrg()
		{
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.wizard_ready_frg, container, false);

			TextView t = view.FindViewById<TextView>(Resource.Id.wizard_ready_text);
	        t.Text = Mobile.Tools.Localized.FirstLaunch.Agreement.FirstSetupCompleted;
			// The last argument evaluates to 20 and is passed to the font helper together with the
			// wizard text color.
			FontsUtil.applyCustomFont(t, FontsUtil.BaufraMedium, Resources.GetColor(Resource.Color.wizard_text_color), 2 * 10);

			var icon = view.FindViewById<ImageView>(Resource.Id.wizard_ready_icon);

			Button exploreButton = view.FindViewById<Button>(Resource.Id.explore_the_app_button);
			exploreButton.Text = Mobile.Tools.Localized.Home.ExploreTheApp;
			exploreButton.Click += OnNextPressed;
			FontsUtil.applyCustomFont(exploreButton, FontsUtil.BaufraDemibold);

			Button practiceButton = view.FindViewById<Button>(Resource.Id.start_practice_button);
			practiceButton.Text = Mobile.Tools.Localized.Practice.StartPractice;
			practiceButton.Click += OnPracticePressed;
			FontsUtil.applyCustomFont(practiceButton, FontsUtil.BaufraDemibold);
			
			return view;
		}

	    public override void OnCreate(Bundle savedInstanceState)
	    {
		    base.OnCreate(savedInstanceState);
		    // The navigation bar is hidden and its title emptied before the view is created.
		    SetNavigationBarHidden(true);
		    SetNavigationBarTitle(string.Empty);
	    }

	    public override void OnBackButtonPressed()
	    {
		    // Overriden empty method to conevrt base behaviour from previous screen
	    }

		void OnNextPressed(object sender, EventArgs eventArgs)
		{
			// ClearTask together with NewTask starts the main activity as a new task root, so
			// Back cannot return to the wizard.
			Intent intent = new Intent(Activity, Main.Instance.MainActivityType);
			intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
			StartActivity(intent);
		}

		/// <summary>
		/// Empty here, so the practice button does nothing unless a subclass overrides this method.
		/// </summary>
		protected virtual void OnPracticePressed(object sender, EventArgs eventArgs)
		{
		}
	}
}
