/*
 * Binds a practice layout with a stars widget, an edit text, a hint panel and an intelligent hint
 * view to IPracticeViewHolder. The keyboard, retype and skip buttons come from the HintsViewHolder
 * built over the keyboard hint container. Only VerticalHintsHolder and ScrollButton return null.
 * ShowIntelligentHint and SetIntelligentHintVisible drive the IntelligentHintView. Showing it
 * makes it visible, sets its feedback callback and loads the view model into it.
 */
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Utils;
using Android.Views;
using Android.Widget;
using Mobile.Practice;
using Mobile.Tools;

namespace Android.Core.Sources.Practice.ViewHolder
{
    public class GapExerciceViewHolder : IPracticeViewHolder
    {
        public readonly HintsViewHolder HintsViewHolder;
        public readonly StarsWidget StarsWidget;

        public ShadowButton RetypeButton => HintsViewHolder.RetypeButton;
        public ShadowButton SkipButton => HintsViewHolder.SkipButton;
        public TextView HintTitle { get; }
        public TextView HintContentDetails { get; }
        public CustomKeyboard CustomKeyboard => HintsViewHolder.Keyboard;
        public StarsWidget Stars => StarsWidget;
        public FrameLayout StarsLayout { get; }
        public TextView UnitName { get; }

        public PracticeEditText EditText { get; }
        public ViewGroup HintContentPanel { get; }
        public IntelligentHintView IntelligentHintView { get; }

        public LinearLayout TranslationContainer { get; }
        public VerticalHintContainerView VerticalHintsHolder => null;
        public ImageButton ScrollButton => null;
        public ScrollableView ScrollableView { get; }
        public View FadeView { get; }

        public GapExerciceViewHolder(View root)
        {
            StarsWidget = root.FindViewById<StarsWidget>(Resource.Id.stars);
            UnitName = root.FindViewById<TextView>(Resource.Id.unit);
            EditText = root.FindViewById<PracticeEditText>(Resource.Id.edit_text);
            HintContentPanel = root.FindViewById<FrameLayout>(Resource.Id.hint_content_panel);
            TranslationContainer = root.FindViewById<LinearLayout>(Resource.Id.flashcard_translations_container);
            HintTitle = root.FindViewById<TextView>(Resource.Id.hintTitle);
            HintContentDetails = root.FindViewById<TextView>(Resource.Id.hint_content_details);
            StarsLayout = root.FindViewById<FrameLayout>(Resource.Id.stars_layout);
            HintsViewHolder = new HintsViewHolder(root.FindViewById(Resource.Id.keyboard_hint_container));
            IntelligentHintView = root.FindViewById<IntelligentHintView>(Resource.Id.intelligent_hint_view);
            // HintTitle must already be assigned here, since both the font size helper and the
            // colour call below receive it.
            FontsUtil.SetDefinitionTitleFontSize(HintTitle);
            FadeView = root.FindViewById(Resource.Id.fade_view);
            // Uses the same id as HintContentPanel, so both members refer to one view, typed as a
            // FrameLayout there and as a ScrollableView here. That view must therefore be a
            // ScrollableView.
            ScrollableView = root.FindViewById<ScrollableView>(Resource.Id.hint_content_panel);

            HintTitle.SetTextColor(Application.Current.Colors.DefinitionTitleColor.ToAndroidColor());
        }

        /// <summary>
        /// The view is made visible before ReloadData. The callback is assigned rather than added
        /// on each call, so the latest onFeedbackPressed replaces the previous one.
        /// </summary>
        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, System.Action onFeedbackPressed)
        {
            IntelligentHintView.Visibility = ViewStates.Visible;
            IntelligentHintView.OnFeedbackPressed = onFeedbackPressed;
            IntelligentHintView.ReloadData(viewModel);
        }

        public void SetIntelligentHintVisible(bool visible)
        {
            // Hiding uses Gone rather than Invisible, so the view gives up its layout space.
            IntelligentHintView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
