/*
 * Fills the step indicator on a registration screen: a progress bar, a title for the step and a
 * "step/total" label, each with set fonts and colors. When the mobile config enables one-step
 * signup it returns at once and leaves the indicator as the layout defines it.
 */
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Core.Sources.Utils;
using Android.Text.Style;
using Android.Text;
using Android.Util;
using Mobile.Tools;
using Localized = Mobile.Tools.Localized;

namespace Android.Core.Sources.Screens.Registration
{
	public class RegistrationProgressHelper
	{
        /// <summary>
        /// Progress bar maximum and the denominator of the step label; GetProgressbarTitle also
        /// handles step 3, which this total never marks as the last step.
        /// </summary>
        static readonly int TotalStepsCount = 2;

		public static void SetRegistrationProgressStep (View view, int step)
		{
            if (Application.mobileConfig.registration.oneStepSignupProcess)
				return;
			
			var stepBarLabels = view.FindViewById<ViewGroup> (Resource.Id.registr_step_bar_labels);
			stepBarLabels.Visibility = ViewStates.Visible;

            var isLastStep = step == TotalStepsCount;

            var r = view.FindViewById<ProgressBar> (Resource.Id.create_acc_progress);
			r.ProgressDrawable.SetColorFilter(view.Context.Resources.GetColor(Resource.Color.statistic_primary_color), PorterDuff.Mode.SrcIn);
			r.Max = TotalStepsCount;
			r.Progress = step;
			r.Visibility = ViewStates.Visible;

			var desc = view.FindViewById<TextView> (Resource.Id.create_acc_geninfo_label);
			desc.Text = GetProgressbarTitle(step);
            // The last step uses the smaller base18 size and earlier steps use base20; both labels
            // get the same size.
            var fontsize = isLastStep ? Resource.Dimension.base18_text : Resource.Dimension.base20_text;
            FontsUtil.applyCustomFont(desc, FontsUtil.BaufraDemibold);
			FontsUtil.ApplyFontSize(desc, fontsize);

			var stepLabel = view.FindViewById<TextView> (Resource.Id.create_acc_geninfo_step);
			var s = new SpannableString(step + "/" + TotalStepsCount);
			// Only the character range 0 to 1 is colored, so step 2 gives "2/2" with the first "2"
			// blue; a two-digit step would have only its first digit colored.
			s.SetSpan(new ForegroundColorSpan (view.Context.Resources.GetColor(Resource.Color.primary_blue)), 0, 1, Android.Text.SpanTypes.ExclusiveExclusive);
			stepLabel.TextFormatted = s;
			FontsUtil.applyCustomFont(stepLabel, FontsUtil.BaufraDemibold);
			FontsUtil.ApplyFontSize(stepLabel, fontsize);
		}

		static string GetProgressbarTitle (int step)
		{
            // Step 1 gives the general info title, 2 the language title and 3 the newsletter
            // title; any other value gives an empty title.
            switch (step) {
				case 1:
					return Localized.Profile.GeneralInfo;
				case 2:
                    return Localized.Profile.YourLanguage;
				case 3:
					return Localized.Profile.Newsletter;
				default:
					return "";
			}
		}
	}
}
