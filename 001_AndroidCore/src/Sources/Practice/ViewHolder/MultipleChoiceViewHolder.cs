/*
 * Binds a word-choice practice layout to IPracticeViewHolder. The options go in OptionsGridView,
 * and the instruction text is set from the view model's ChooseCorrectWord string in the demibold
 * font. Retype and skip come from the nested HintsViewHolder, and scrolling from the vertical hint
 * container. The retype button gets the branding gradient. Members with no view in this layout
 * return null, and the intelligent hint methods do nothing.
 */
using System;
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Utils;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Practice;
using Mobile.Practice;

namespace Android.Core.Sources.Practice.ViewHolder
{
    public class MultipleChoiceViewHolder : IPracticeViewHolder
    {
        public readonly HintsViewHolder HintsViewHolder;
        public readonly GridView OptionsGridView;

        public ShadowButton RetypeButton => HintsViewHolder.RetypeButton;
        public ShadowButton SkipButton => HintsViewHolder.SkipButton;
        public TextView HintTitle => null;
        public TextView HintContentDetails => null;
        public CustomKeyboard CustomKeyboard => null;
        public StarsWidget Stars => null;
        public FrameLayout StarsLayout => null;
        public TextView UnitName { get; }
        public PracticeEditText EditText { get; }
        public ViewGroup HintContentPanel => null;
        public LinearLayout TranslationContainer => null;
        public ImageButton ScrollButton { get; }
        /// <summary>
        /// Looked up through VerticalHintsHolder on every read, so it fails if the vertical hint
        /// container id is absent.
        /// </summary>
        public ScrollableView ScrollableView => VerticalHintsHolder.NestedScrollView;
        public View FadeView { get; }

        public VerticalHintContainerView VerticalHintsHolder { get; }

        public MultipleChoiceViewHolder(View root)
        {
            // Created on the root's context instead of found by id, giving the interface a
            // non-null edit text.
            EditText = new PracticeEditText(root.Context);
            UnitName = root.FindViewById<TextView>(Resource.Id.unit);
            VerticalHintsHolder = root.FindViewById<VerticalHintContainerView>(Resource.Id.verticalHintContainerView);
            HintsViewHolder = new HintsViewHolder(root.FindViewById(Resource.Id.hints_layout));
            OptionsGridView = root.FindViewById<GridView>(Resource.Id.options_container);
            ScrollButton = root.FindViewById<ImageButton>(Resource.Id.scroll_button);
            FadeView = root.FindViewById(Resource.Id.fade_view);

            var instructionText = root.FindViewById<TextView>(Resource.Id.instruction_text);
            instructionText.Text = PracticeViewModel.ChooseCorrectWord;
            instructionText.applyCustomFont(FontsUtil.BaufraDemibold);

            EditText = new PracticeEditText(root.Context);

            // Must run after HintsViewHolder is set, because RetypeButton reads through it.
            RetypeButton.AddBrandingGradient();
        }

        /// <summary>
        /// Empty, so showing or hiding intelligent hints has no effect for this screen.
        /// </summary>
        public void SetIntelligentHintVisible(bool visible)
        {
        }

        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
        {
        }
    }
}
