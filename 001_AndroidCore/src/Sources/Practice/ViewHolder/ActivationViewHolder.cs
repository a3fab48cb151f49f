/*
 * Binds the views of one practice layout to the IPracticeViewHolder members, looking each one up
 * by resource id once, in the constructor. Members this layout has no view for, such as the
 * keyboard, stars widget, edit text, scroll button and vertical hint container, return null, so
 * code using the interface has to check them. The retype and skip buttons are not looked up here.
 * They are forwarded from the nested ActivationHintsViewHolder built over the hints layout. Both
 * intelligent hint methods do nothing here.
 */
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Practice.Widgets;
using System;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Utils;
using Mobile.Core.ViewModel.Practice;
using Mobile.Practice;
using Mobile.Tools;

namespace Android.Core.Sources.Practice.ViewHolder
{
    public class ActivationViewHolder : IPracticeViewHolder
    {

        public readonly TextView ActivationText;
        public readonly ActivationHintsViewHolder HintsViewHolder;
        /// <summary>
        /// Forwarded on every read, so it needs HintsViewHolder to have been assigned in the
        /// constructor.
        /// </summary>
        public ShadowButton RetypeButton => HintsViewHolder.RetypeButton;
        public ShadowButton SkipButton => HintsViewHolder.SkipButton;
        public TextView HintTitle { get; }
        public TextView HintContentDetails { get; }
        public CustomKeyboard CustomKeyboard => null;
        public StarsWidget Stars => null;
        public FrameLayout StarsLayout { get; }
        public TextView UnitName { get; }
		public PracticeEditText EditText => null;
        public ViewGroup HintContentPanel { get; }
        public LinearLayout TranslationContainer { get; }
        public VerticalHintContainerView VerticalHintsHolder => null;
        public ImageButton ScrollButton => null;
        public ScrollableView ScrollableView => null;
        public View FadeView => null;

        /// <summary>
        /// Expects root to contain every id used below. FindViewById returns null for a missing id,
        /// and the SetTextColor call on HintTitle would then throw.
        /// </summary>
        public ActivationViewHolder(View root)
        {
            UnitName = root.FindViewById<TextView>(Resource.Id.unit);
            ActivationText = root.FindViewById<TextView>(Resource.Id.activationText);
            HintTitle = root.FindViewById<TextView>(Resource.Id.hintTitle);
            HintContentDetails = root.FindViewById<TextView>(Resource.Id.hint_content_details);
            HintContentPanel = root.FindViewById<FrameLayout>(Resource.Id.hint_content_panel);
            TranslationContainer = root.FindViewById<LinearLayout>(Resource.Id.flashcard_translations_container);
            StarsLayout = root.FindViewById<FrameLayout>(Resource.Id.stars_layout);
            HintsViewHolder = new ActivationHintsViewHolder(root.FindViewById(Resource.Id.hints_layout));
            var tableLayout = root.FindViewById<LinearLayout>(Resource.Id.hint_content_container);
   
            // Replaces any layout colour with DefinitionTitleColor from the application colour
            // scheme, converted to an Android colour.
            HintTitle.SetTextColor(Application.Current.Colors.DefinitionTitleColor.ToAndroidColor());

        }

        /// <summary>
        /// Left empty so callers can invoke the intelligent hint methods through the interface
        /// without a type check.
        /// </summary>
        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
        {
        }

        public void SetIntelligentHintVisible(bool visible)
        {
        }
    }
}
