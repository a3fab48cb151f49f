/*
 * Binds a picture-choice practice layout to IPracticeViewHolder. The options go into
 * OptionsGridView, the layout's single image view is hidden, and the instruction shows the
 * localized ChooseCorrectPicture text. Retype and skip are forwarded from the nested
 * HintsViewHolder, and the scroll view from the vertical hint container. Members with no view in
 * this layout return null. Both intelligent hint methods are empty.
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
using Mobile.Tools;

namespace Android.Core.Sources.Practice.ViewHolder
{
    public class ImageDistractorsViewHolder : IPracticeViewHolder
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
        /// Read through VerticalHintsHolder each time, so it throws if that container was not found
        /// in the layout.
        /// </summary>
        public ScrollableView ScrollableView => VerticalHintsHolder.NestedScrollView;
        public View FadeView { get; }

        public VerticalHintContainerView VerticalHintsHolder { get; }

        public ImageDistractorsViewHolder(View root)
        {
            // EditText is not one of the layout lookups. A PracticeEditText is created on the
            // root's context so that the interface member is non-null.
            EditText = new PracticeEditText(root.Context);
            UnitName = root.FindViewById<TextView>(Resource.Id.unit);
            HintsViewHolder = new HintsViewHolder(root.FindViewById(Resource.Id.hints_layout));
            VerticalHintsHolder = root.FindViewById<VerticalHintContainerView>(Resource.Id.verticalHintContainerView);
            OptionsGridView = root.FindViewById<GridView>(Resource.Id.options_container);
            ScrollButton = root.FindViewById<ImageButton>(Resource.Id.scroll_button);
            FadeView = root.FindViewById(Resource.Id.fade_view);

            // Hidden with Gone, so the image takes no layout space.
            root.FindViewById<ImageView>(Resource.Id.image).Visibility = ViewStates.Gone;
            var instructionText = root.FindViewById<TextView>(Resource.Id.instruction_text);
            instructionText.Text = Localized.Practice.ChooseCorrectPicture;
            instructionText.applyCustomFont(FontsUtil.BaufraDemibold);

			EditText = new PracticeEditText(root.Context);

            // RetypeButton forwards to HintsViewHolder, so this line has to follow that
            // assignment.
            RetypeButton.AddBrandingGradient();
        }

        /// <summary>
        /// Both intelligent hint methods are no-ops for this screen.
        /// </summary>
        public void SetIntelligentHintVisible(bool visible)
        {
        }

        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
        {
        }
    }
}
