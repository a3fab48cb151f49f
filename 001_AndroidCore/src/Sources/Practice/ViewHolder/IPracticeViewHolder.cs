/*
 * Internal contract that exposes the practice screen's views: buttons, hint panels, keyboard,
 * stars, edit text, translation container and scrolling widgets.
 */
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Practice.Widgets;
using Android.Views;
using Android.Widget;
using Mobile.Practice;
using System;

namespace Android.Core.Sources.Practice.ViewHolder
{
    internal interface IPracticeViewHolder
    {
        ShadowButton RetypeButton { get; }
        ShadowButton SkipButton { get; }
        TextView HintTitle { get; }
        TextView HintContentDetails { get; }
        CustomKeyboard CustomKeyboard { get; }
        StarsWidget Stars { get; }
        FrameLayout StarsLayout { get; }
        TextView UnitName { get; }
        PracticeEditText EditText { get; }
        ViewGroup HintContentPanel { get; }
        LinearLayout TranslationContainer { get; }
        /// <summary>
        /// Takes the hint's view model together with a callback for feedback presses, and
        /// SetIntelligentHintVisible below toggles the hint separately.
        /// </summary>
        void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed);
        void SetIntelligentHintVisible(bool visible);
        VerticalHintContainerView VerticalHintsHolder { get; }
        ImageButton ScrollButton { get; }
        ScrollableView ScrollableView { get; }
        View FadeView { get; }
    }
}
