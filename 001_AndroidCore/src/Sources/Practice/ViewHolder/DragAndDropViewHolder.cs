/*
 * Binds a layout where word parts are combined to IPracticeViewHolder. The pieces live in
 * SnippetsView and the combined result in CombinedContainerView. Every view is found by id from
 * the inflated root in the constructor. ScrollableView is taken from the vertical hint container,
 * and the retype and skip buttons from the nested HintsViewHolder. Interface members with no view
 * here return null, and the intelligent hint methods do nothing. CombinedWordsCount is a public
 * mutable field that this class itself never changes.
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
    public class DragAndDropViewHolder : IPracticeViewHolder
    {
        public readonly HintsViewHolder HintsViewHolder;
        public readonly SnippetContainerView SnippetsView;
        public readonly FrameLayout CombinedContainerView;

        public readonly RelativeLayout MainView;
        public readonly Button InstructionButton;
        public readonly TextView ResultTextView;
        /// <summary>
        /// Starts at 0 and is not written anywhere in this class.
        /// </summary>
        public int CombinedWordsCount;
        public VerticalHintContainerView VerticalHintsHolder { get; }

        public ImageButton ScrollButton { get; }
        /// <summary>
        /// Evaluated on each read. If the vertical hint container id is missing,
        /// VerticalHintsHolder is null and this throws.
        /// </summary>
        public ScrollableView ScrollableView => VerticalHintsHolder.NestedScrollView;
        public View FadeView { get; }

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

        public DragAndDropViewHolder(View root)
        {
            UnitName = root.FindViewById<TextView>(Resource.Id.unit);
            HintsViewHolder = new HintsViewHolder(root.FindViewById(Resource.Id.hints_layout));
            VerticalHintsHolder = root.FindViewById<VerticalHintContainerView>(Resource.Id.verticalHintContainerView);
            ScrollButton = root.FindViewById<ImageButton>(Resource.Id.scroll_button);
            FadeView = root.FindViewById(Resource.Id.fade_view);
            SnippetsView = root.FindViewById<SnippetContainerView>(Resource.Id.uncombined_grid);
            CombinedContainerView = root.FindViewById<FrameLayout>(Resource.Id.combined_container);
            MainView = root.FindViewById<RelativeLayout>(Resource.Id.activation_view);

			// Not looked up from the layout. A new PracticeEditText is created on the root's
			// context, and it is not added to the view tree here, so the interface member is
			// non-null.
			EditText = new PracticeEditText(root.Context);

            ResultTextView = root.FindViewById<TextView>(Resource.Id.result_text_view);
            ResultTextView.applyCustomFont(FontsUtil.BaufraDemibold);

            var instructionText = root.FindViewById<TextView>(Resource.Id.instruction_text);
            // The instruction text comes from the view model's CombineWordParts string and uses
            // the demibold font.
            instructionText.Text = PracticeViewModel.CombineWordParts;
            instructionText.applyCustomFont(FontsUtil.BaufraDemibold);
            InstructionButton = root.FindViewById<Button>(Resource.Id.instruction_button);
            var param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.SetMargins(32, 32, 32, 32);

            // RetypeButton resolves through HintsViewHolder, so this line must stay after
            // HintsViewHolder is assigned.
            RetypeButton.AddBrandingGradient();
        }

        /// <summary>
        /// Both intelligent hint methods are empty, so calls through the interface have no effect
        /// for this screen.
        /// </summary>
        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
        {
        }

        public void SetIntelligentHintVisible(bool visible)
        {
        }
    }
}
