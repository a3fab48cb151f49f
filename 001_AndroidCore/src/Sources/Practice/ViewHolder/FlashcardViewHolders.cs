/*
 * Holds view references for practice screens, each looked up once by resource id from a root view.
 * FlashcardViewHolder serves the typing flashcard with stars, answer field, hints area, scroll
 * view and intelligent-hint view. FlashcardActivationViewHolder serves the activation card and
 * returns null for most members. ActivationHintsViewHolder and its subclass HintsViewHolder wrap
 * the skip and retype buttons, the answer and hint panels, and the keyboard.
 */
using System;
using Android.Content;
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Mobile.Practice;

namespace Android.Core.Sources.Practice.ViewHolder
{
	public class FlashcardViewHolder : IPracticeViewHolder
	{
		public readonly ImageView FlagIcon;
		public readonly ImageView GiveupHintIcon;
		public readonly LinearLayout HintsListContainer;
		public readonly HintsViewHolder HintsViewHolder;

		public IntelligentHintView IntelligentHintView { get; }
		public ImageButton ScrollButton { get; }
		/// <summary>
		/// Retype, skip and keyboard are forwarded from the nested HintsViewHolder built over
		/// keyboard_hint_container.
		/// </summary>
		public ShadowButton RetypeButton => HintsViewHolder.RetypeButton;

		public ShadowButton SkipButton => HintsViewHolder.SkipButton;

		/// <summary>
		/// Members this layout lacks return null, so callers going through IPracticeViewHolder must
		/// check for null.
		/// </summary>
		public TextView HintTitle => null;

		public TextView HintContentDetails => null;

		public CustomKeyboard CustomKeyboard => HintsViewHolder.Keyboard;

		public StarsWidget Stars { get; }

		public FrameLayout StarsLayout { get; }

		public TextView UnitName { get; }

		public PracticeEditText EditText { get; }

		public ViewGroup HintContentPanel => null;

		public LinearLayout TranslationContainer => null;

		public VerticalHintContainerView VerticalHintsHolder => null;

		public ScrollableView ScrollableView { get; }

		public View FadeView { get; }

		public FlashcardViewHolder(View root)
		{
			Stars = root.FindViewById<StarsWidget>(Resource.Id.stars);
			UnitName = root.FindViewById<TextView>(Resource.Id.unit);
			EditText = root.FindViewById<PracticeEditText>(Resource.Id.flashcard_edit_text);

			HintsListContainer = root.FindViewById<LinearLayout>(Resource.Id.flashcard_hints_list);
			GiveupHintIcon = root.FindViewById<ImageView>(Resource.Id.giveup_hint_icon);
			FlagIcon = root.FindViewById<ImageView>(Resource.Id.flashcard_flag_icon);
			StarsLayout = root.FindViewById<FrameLayout>(Resource.Id.stars_layout);
			// The layout must contain keyboard_hint_container holding skip and retype buttons,
			// because the nested holder styles those buttons as soon as it finds them.
			HintsViewHolder = new HintsViewHolder(root.FindViewById(Resource.Id.keyboard_hint_container));
			IntelligentHintView = root.FindViewById<IntelligentHintView>(Resource.Id.intelligent_hint_view);

			ScrollableView = root.FindViewById<ScrollableView>(Resource.Id.flashcards_scroll);
			ScrollButton = root.FindViewById<ImageButton>(Resource.Id.scroll_button);
			FadeView = root.FindViewById(Resource.Id.fade_view);
		}

		public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
		{
			IntelligentHintView.Visibility = ViewStates.Visible;
			IntelligentHintView.OnFeedbackPressed = onFeedbackPressed;
			IntelligentHintView.ReloadData(viewModel);

			// Posting defers the scroll until after the next layout pass, when the hint view's Top
			// reflects its newly visible position.
			ScrollableView.Post(() => { ScrollableView.SmoothScrollTo(0, IntelligentHintView.Top); });
		}

		public void SetIntelligentHintVisible(bool visible)
		{
			// Gone rather than Invisible, so a hidden hint takes no room in the scroll content.
			IntelligentHintView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
		}
	}

	public class FlashcardActivationViewHolder : IPracticeViewHolder
	{
		public ShadowButton RetypeButton => null;

		public ShadowButton SkipButton => null;

		public TextView HintTitle => null;

		public TextView HintContentDetails => null;

		public CustomKeyboard CustomKeyboard => null;

		public StarsWidget Stars => null;

		public readonly FrameLayout FlashcardActivationLayout;
		public FrameLayout StarsLayout { get; }

		public TextView UnitName { get; }

		public PracticeEditText EditText => null;

		public ViewGroup HintContentPanel => null;

		public LinearLayout TranslationContainer => null;

		public VerticalHintContainerView VerticalHintsHolder => null;

		public ImageButton ScrollButton => null;

		public ScrollableView ScrollableView => null;

		public View FadeView => null;

		public FlashcardActivationViewHolder(View root)
		{
			FlashcardActivationLayout = root.FindViewById<FrameLayout>(Resource.Id.flashcard_activation_layout);
			StarsLayout = root.FindViewById<FrameLayout>(Resource.Id.stars_layout);
			UnitName = root.FindViewById<TextView>(Resource.Id.unit);
			// Only the unit name receives the custom font here.
			FontsUtil.applyCustomFont(UnitName, FontsUtil.BaufraRegular);
		}

		/// <summary>
		/// The activation card has no intelligent hint, so both of these methods do nothing.
		/// </summary>
		public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed) { }

		public void SetIntelligentHintVisible(bool visible) { }
	}

	/// <summary>
	/// Base holder for the hints area; the buttons are styled white as soon as they are found, so
	/// the root must contain skip_button and retype_btn.
	/// </summary>
	public class ActivationHintsViewHolder
	{
		public readonly View AnswerPanel;
		public readonly View HintsPanelContainer;
		public readonly ShadowButton RetypeButton;
		public readonly ShadowButton SkipButton;
		public ImageButton ScrollButton => null;
		public View FadeView => null;

		public ActivationHintsViewHolder(View root)
		{
			SkipButton = root.FindViewById<ShadowButton>(Resource.Id.skip_button);
			SkipButton.AddWhiteColor();

			RetypeButton = root.FindViewById<ShadowButton>(Resource.Id.retype_btn);
			RetypeButton.AddWhiteColor();

			AnswerPanel = root.FindViewById(Resource.Id.panel_answer);
			HintsPanelContainer = root.FindViewById(Resource.Id.hint_panel_container);
		}

		/// <summary>
		/// Both do nothing; this class does not declare IPracticeViewHolder but has methods of the
		/// same shape.
		/// </summary>
		public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed) { }

		public void SetIntelligentHintVisible(bool visible) { }
	}

	public class HintsViewHolder : ActivationHintsViewHolder
	{
		/// <summary>
		/// Adds the custom keyboard, found under the same root as the buttons.
		/// </summary>
		public readonly CustomKeyboard Keyboard;

		public HintsViewHolder(View root) : base(root)
		{
			Keyboard = root.FindViewById<CustomKeyboard>(Resource.Id.keyboard);
		}
	}
}
