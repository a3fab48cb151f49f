/*
 * Shows up to three language flag images and a trial badge inside an inflated layout. Init binds
 * the image views once, and SetFlags fills them from a LanguagesViewModel. Every layout pass asks
 * OnboardingManager whether to show the tutorial popup anchored to this widget.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Widget;
using Mobile.Core.Model;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Onboarding;
using Android.Core.Sources.Onboarding;
using Android.Views;
using Android.Core.Sources.Utils;
using static Mobile.Onboarding.BaseOnboardingItem;

namespace Android.Core.Sources.Widgets
{
    /// <summary>
    /// Role:   widget to display flags of currently selected languages
    /// </summary>
    public class FlagsWidget : RelativeLayout
    {
        private ImageView[] flags;
        private ImageView mFlagTrial;
        /// <summary>
        /// Matches the three flag image IDs bound in Init, and sizes the flags array.
        /// </summary>
        private const int MaxFlags = 3;

        public FlagsWidget(Context context) : base(context)
        {
            Init ();
        }

        public FlagsWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init ();
        }

        public FlagsWidget(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init ();
        }

        private void Init()
        {
            var root = Inflate(Context, Resource.Layout.flags_widget, this);

            flags = new ImageView[MaxFlags];
            flags[0] = root.FindViewById<ImageView>(Resource.Id.flag1);
            flags[1] = root.FindViewById<ImageView>(Resource.Id.flag2);
            flags[2] = root.FindViewById<ImageView>(Resource.Id.flag3);
            mFlagTrial = root.FindViewById<ImageView>(Resource.Id.flag_trial);
        }

        public void SetFlags(LanguagesViewModel model)
        {
            // A null model leaves the flags unchanged.
            if (model == null)
            {
                return;
            }

            List<Language> models = model.SelectedModels;
            // When not all languages are enabled, only the first flag stays visible and the trial
            // badge takes the place of the other two.
            var showOnlyFirstFlag = !model.AllLanguagesEnabled;

            for (int i = 0; i < flags.Length; ++i)
            {
                flags[i].Visibility = showOnlyFirstFlag && i > 0 ? ViewStates.Gone : ViewStates.Visible;
                // Slots beyond the selected languages get the literal name "null". Example: with
                // two selected languages and all enabled, slots 0 and 1 come from the model, and
                // slot 2 stays visible with the "null" name.
                string name = i < models.Count ? models[i].ImageName : "null";
                flags[i].SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(name, Context));
            }
            mFlagTrial.Visibility = showOnlyFirstFlag ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Runs on every layout pass, not only the first, and passes this widget as the popup's
            // anchor.
            OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(Dictionary.SelectLanguagesButton, this));
        }
    }
}
