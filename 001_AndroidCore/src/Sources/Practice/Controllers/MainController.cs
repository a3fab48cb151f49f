/*
 * Drives the practice screen's exercise pages. It inflates or reuses one page per exercise layout,
 * wraps each in its view holder, and wires fonts, skip, retype and keyboard handlers once in the
 * constructor. CurrentMode selects which holder the hint, scroll, keyboard and star properties
 * resolve to, so it must be set before those properties are read or the methods using them run.
 * Hint text and translations are swapped in the shared hint panel, the scroll button follows the
 * scrollable view's events, and clicks are forwarded to the IPracticeCallbacks provider.
 */
using System;
using SolvoVia;
using Android.Core.Sources.Practice.ViewHolder;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using static Mobile.Tools.Localized;
using Mobile.Core.ViewModel.Dictionary;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Onboarding;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Practice.Hints;
using Mobile.Core.ViewModel.Practice;
using Mobile.Practice;
using static Mobile.Core.ViewModel.Practice.PracticeViewModel;
using ImageView = Android.Widget.ImageView;
using Java.Util;
using MediaPlayer = Android.Media.MediaPlayer;

namespace Android.Core.Sources.Practice.Controllers
{
    public class MainController
    {
        protected IPracticeCallbacks Provider;
        /// <summary>
        /// Cache of inflated pages, indexed by the same numbers ConstructPage switches on. A page
        /// index of 7 or more fails here before ConstructPage is reached.
        /// </summary>
        View[] pages = new View[7];

        /// <summary>
        /// Length in milliseconds of the drag-and-drop instruction animation.
        /// </summary>
        int animationDuration = 1500;

        public MainController(IPracticeCallbacks callbackProvider)
        {
            Provider = callbackProvider;
            // The page numbers below must match the layouts ConstructPage returns for them. Each
            // page is inflated with attachToRoot false, so it is not added to the flipper here.
            var flipper = Provider.ContentContainer.FindViewById(Resource.Id.practice_content_flipper) as ViewGroup;
            ActivationViewHolder = new ActivationViewHolder(GetPage(0, flipper));
            GapExerciceViewHolder = new GapExerciceViewHolder(GetPage(1, flipper));
            FlashcardViewHolder = new FlashcardViewHolder(GetPage(2, flipper));
            FlashcardActivationViewHolder = new FlashcardActivationViewHolder(GetPage(3, flipper));
            DragAndDropViewHolder = new DragAndDropViewHolder(GetPage(4, flipper));

            MultipleChoiceViewHolder = new MultipleChoiceViewHolder(GetPage(5, flipper));

            ImageDistractorsViewHolder = new ImageDistractorsViewHolder(GetPage(6, flipper));

            FontsUtil.applyCustomFont(ImageDistractorsViewHolder.UnitName, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(MultipleChoiceViewHolder.UnitName, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(DragAndDropViewHolder.UnitName, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(ActivationViewHolder.UnitName, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(GapExerciceViewHolder.UnitName, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(FlashcardViewHolder.UnitName, FontsUtil.BaufraMedium);

            //activation & gap
            InitRetypeBtn(ActivationViewHolder.HintsViewHolder.RetypeButton);
            InitRetypeBtn(GapExerciceViewHolder.HintsViewHolder.RetypeButton);

            // Each of these buttons forwards to Provider.OnSkipClick through OnSkip.
            InitSkipBtn(ActivationViewHolder.HintsViewHolder.SkipButton);
            InitSkipBtn(GapExerciceViewHolder.HintsViewHolder.SkipButton);
            InitSkipBtn(DragAndDropViewHolder.HintsViewHolder.SkipButton);
            InitSkipBtn(MultipleChoiceViewHolder.HintsViewHolder.SkipButton);
            InitSkipBtn(ImageDistractorsViewHolder.HintsViewHolder.SkipButton);

            InitHintTitleAndDescriptionUi(ActivationViewHolder);
            InitHintTitleAndDescriptionUi(GapExerciceViewHolder);
            // Only the gap and flashcard holders get the custom keyboard wiring. InitKeyboard
            // returns quietly for a holder that lacks a keyboard or edit text.
            InitKeyboard(GapExerciceViewHolder);
            InitKeyboard(FlashcardViewHolder);

            FontsUtil.applyCustomFont(ActivationViewHolder.ActivationText, FontsUtil.BaufraRegular);
        }

        public void PlayVerticalHintAudio()
        {
            GetCurrentViewHolder().VerticalHintsHolder?.PlaySound();
        }

        public void OnUseHint(object sender, IHintViewModel model)
        {
            // Stars are refreshed on both the gap and flashcard holders whatever the current mode,
            // using counts read from the provider's model. Sender and model are not used.
            GapExerciceViewHolder.StarsWidget.setStars(Provider.Model.StarsUsedCount, Provider.Model.StarsFilledCount, Provider.Model.StarsTotalCount);
            FlashcardViewHolder.Stars.setStars(Provider.Model.StarsUsedCount, Provider.Model.StarsFilledCount, Provider.Model.StarsTotalCount);
        }

        public void SetHintTitle(string name)
        {
            HintTitle.Text = name;
            FontsUtil.applyCustomFont(HintTitle, FontsUtil.BaufraDemibold);
            FontsUtil.SetDefinitionTitleFontSize(HintTitle);
        }

        public void SetHintDetails(string details, bool externalTranslation)
        {
            FontsUtil.applyCustomFont(HintDetails, FontsUtil.BaufraDemibold);
            // External translations use the practice value font size, and other details use the
            // gap one.
            if (externalTranslation)
            {
                FontsUtil.SetDefinitionPracticeValueFontSize(HintDetails);
            }
            else
            {
                FontsUtil.SetGapDefinitionPracticeValueFontSize(HintDetails);
            }
            HintDetails.Text = details;
            HintDetails.Visibility = ViewStates.Visible;
            // Details and the translation list share the panel: SetHintDetails and SetTranslations
            // each show their own view and hide the other.
            TranslationHintContainer.Visibility = ViewStates.Gone;
        }

        public void SetTranslations(TranslationsViewModel translationsViewModel)
        {
            // Cleared first so that repeated calls replace the list instead of appending to it.
            TranslationHintContainer.RemoveAllViews();
            for (int i = 0; i < translationsViewModel.ViewModels.Count; i++)
            {
                var translation = translationsViewModel.ViewModels[i];
                // Translations without a description get no row, so the list can end up empty
                // while still being made visible.
                if (!string.IsNullOrEmpty(translation.Description))
                {
                    var clozeView = LayoutInflater.FromContext(TranslationHintContainer.Context).Inflate(Resource.Layout.sense_translation_item, TranslationHintContainer, false);
                    var senseLabel = clozeView.FindViewById<TextView>(Resource.Id.language);
                    var senseFlag = clozeView.FindViewById<ImageView>(Resource.Id.language_flag);
                    senseLabel.Text = translation.Description;
                    FontsUtil.applyCustomFont(senseLabel, FontsUtil.BaufraDemibold);
                    FontsUtil.SetDefinitionPracticeValueFontSize(senseLabel);
                    senseFlag.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(translation.FlagImageFile.Path, TranslationHintContainer.Context));

                    TranslationHintContainer.AddView(clozeView);
                }
            }
            HintDetails.Visibility = ViewStates.Gone;
            TranslationHintContainer.Visibility = ViewStates.Visible;
        }

        public void InitRetypeBtn(ShadowButton btn)
        {
            btn.Text = Mobile.Tools.Localized.Practice.Answer;
        }

        public void InitSkipBtn(ShadowButton btn)
        {
            btn.Text = Mobile.Tools.Localized.Practice.Skip;
            // Each call adds one more Click handler, and the constructor calls this once per
            // button.
            btn.Click += OnSkip;
        }

        public void ShowIntelligentHint(IntelligentHintViewModel viewModel, Action onFeedbackPressed)
        {
            GetCurrentViewHolder().ShowIntelligentHint(viewModel, onFeedbackPressed);
        }

        public void SetIntelligentHintVisible(bool visible)
        {
            GetCurrentViewHolder().SetIntelligentHintVisible(visible);
        }

        public void SetUpDragAndDropViewInstructionButton()
        {
            // Removing the handler before adding it keeps exactly one handler however many times
            // this runs.
            DragAndDropViewHolder.InstructionButton.Click -= InstructionButton_Click;
            DragAndDropViewHolder.InstructionButton.Click += InstructionButton_Click;
        }

        void InstructionButton_Click(object sender, EventArgs e)
        {
            DragAndDropViewHolder.InstructionButton.Visibility = ViewStates.Gone;

            // Getting x and y position of the very first snippet view
            int[] firstText = new int[2];
            // SnippetsView needs at least one child here, or GetChildAt(0) returns null.
            DragAndDropViewHolder.SnippetsView.GetChildAt(0).GetLocationOnScreen(firstText);

            Android.Widget.Button mLifter = new Android.Widget.Button(DragAndDropViewHolder.MainView.Context);
            mLifter.SetBackgroundResource(Resource.Drawable.drag);
            mLifter.LayoutParameters = new ViewGroup.LayoutParams(Utils.Utils.DpToPx(mLifter.Context, 16), Utils.Utils.DpToPx(mLifter.Context, 32));
            // The lifter is placed at the snippet's screen x and 64 dp above its screen y. At a
            // density of 2, a snippet at y 400 gives a top margin of 400 - 128 = 272.
            DragAndDropViewHolder.MainView.AddView(mLifter, new RelativeLayout.LayoutParams(Utils.Utils.DpToPx(mLifter.Context, 32), Utils.Utils.DpToPx(mLifter.Context, 32))
            {
                LeftMargin = firstText[0],
                //topMargin has to be decreased(*-1) by the padding of the 32*32 button to get the position of the lifter right.
                TopMargin = firstText[1] - Utils.Utils.DpToPx(mLifter.Context, 64)
            });

            // Position of the destination view
            int[] combinedView = new int[2];
            DragAndDropViewHolder.CombinedContainerView.GetLocationOnScreen(combinedView);

            // Moves only vertically, by the gap between snippet and container plus 32 dp. With the
            // snippet at y 400, the container at y 900 and 32 dp = 64 px, the lifter travels 900 -
            // 400 + 64 = 564 px down.
            var animation = new Android.Views.Animations.TranslateAnimation(0, 0, 0, combinedView[1] - firstText[1] + Utils.Utils.DpToPx(mLifter.Context, 32))
            {
                Duration = animationDuration
            };
            // When the animation ends, the lifter is removed from MainView and the instruction
            // button is shown again. The button stays hidden until then, so only one lifter runs
            // at a time.
            animation.AnimationEnd += (s, arg) =>
            {
                mLifter.Visibility = ViewStates.Gone;
                DragAndDropViewHolder.MainView.RemoveView(mLifter);
                mLifter = null;

                DragAndDropViewHolder.InstructionButton.Visibility = ViewStates.Visible;

            };
            mLifter.StartAnimation(animation);
        }

        /// <summary>
        /// SENSE_CARD_EASY shares FlashcardViewHolder with SENSE_CARD_NORMAL, while SENSE_CARD_PRESENTATION uses
        /// FlashcardActivationViewHolder. Both multiple-choice modes share one holder. Any mode not
        /// listed throws.
        /// </summary>
        IPracticeViewHolder GetCurrentViewHolder()
        {
            switch (CurrentMode)
            {
                case UiExerciseType.TAP_THE_WORD:
                    return ActivationViewHolder;
                case UiExerciseType.GAP_EXERCISE:
                    return GapExerciceViewHolder;
                case UiExerciseType.SENSE_CARD_EASY:
                case UiExerciseType.SENSE_CARD_NORMAL:
                    return FlashcardViewHolder;
                case UiExerciseType.SENSE_CARD_PRESENTATION:
                    return FlashcardActivationViewHolder;
                case UiExerciseType.DRAG_AND_DROP:
                    return DragAndDropViewHolder;
                case UiExerciseType.MULTIPLE_CHOICE:
                case UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT:
                    return MultipleChoiceViewHolder;
                case UiExerciseType.PICTURE_MULTIPLE_CHOICE:
                    return ImageDistractorsViewHolder;
            }
            throw new NullReferenceException("CurrentMode is not initialized");
        }

        public ActivationViewHolder ActivationViewHolder { get; }

        public GapExerciceViewHolder GapExerciceViewHolder { get; }

        public FlashcardViewHolder FlashcardViewHolder { get; }

        public FlashcardActivationViewHolder FlashcardActivationViewHolder { get; }

        public DragAndDropViewHolder DragAndDropViewHolder { get; }

        public MultipleChoiceViewHolder MultipleChoiceViewHolder { get; }

        public ImageDistractorsViewHolder ImageDistractorsViewHolder { get; }

        public UiExerciseType CurrentMode { get; set; }

        /// <summary>
        /// Each of these resolves through GetCurrentViewHolder on every read, so the same property
        /// returns different views after CurrentMode changes. Reading one before CurrentMode names
        /// a listed mode throws.
        /// </summary>
        public ScrollableView ScrollableView => GetCurrentViewHolder().ScrollableView;
        public VerticalHintContainerView VerticalHintsHolder => GetCurrentViewHolder().VerticalHintsHolder;
        public ImageButton ScrollButton => GetCurrentViewHolder().ScrollButton;
        public View FadeView => GetCurrentViewHolder().FadeView;
        public ShadowButton RetypeBtn => GetCurrentViewHolder().RetypeButton;
        public ShadowButton SkipBtn => GetCurrentViewHolder().SkipButton;
        public TextView HintTitle => GetCurrentViewHolder().HintTitle;
        public TextView HintDetails => GetCurrentViewHolder().HintContentDetails;
        public LinearLayout TranslationHintContainer => GetCurrentViewHolder().TranslationContainer;
        public CustomKeyboard Keyboard => GetCurrentViewHolder().CustomKeyboard;
        public PracticeEditText EditText => GetCurrentViewHolder().EditText;
        public StarsWidget Stars => GetCurrentViewHolder().Stars;
        public FrameLayout StartLayout => GetCurrentViewHolder().StarsLayout;
        public TextView UnitName => GetCurrentViewHolder().UnitName;
        public ViewGroup HintContentPanel => GetCurrentViewHolder().HintContentPanel;

        private void ScrollButtonClick(object sender, EventArgs e)
        {
            ScrollableView?.Scroll();
        }

        /// <summary>
        /// Last state applied to the scroll button, used to skip repeated updates with the same
        /// state.
        /// </summary>
        private ScrollButtonState currentScrollState;

        void UpdateFadeView(bool scrollViewCanScroll)
        {
            if (FadeView != null)
            {
                // The fade view shows only while the scrollable view reports it can scroll.
                // Holders without a fade view are left alone.
                FadeView.Visibility = scrollViewCanScroll ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        void UpdateScrollButton(ScrollButtonState state)
        {
            if (ScrollButton == null)
                return;

            // An unchanged state returns early, so each state is applied only the first time it
            // arrives.
            if (currentScrollState == state)
                return;

            if (state == ScrollButtonState.None)
            {
                ScrollButton.Visibility = ViewStates.Gone;
                currentScrollState = state;
                return;
            }

            // Up rotates the arrow 180 degrees, and any other visible state leaves it unrotated.
            ScrollButton.Rotation = (state == ScrollButtonState.Up) ? 180 : 0;

            // State is never None at this point, so this always asks for the button to be shown,
            // with animation.
            ImageUtils.SetVisibilityWithAnimation(ScrollButton, state != ScrollButtonState.None);

            ScrollButton.Invalidate();

            currentScrollState = state;
        }

        public void InitScroll()
        {
            // Needs CurrentMode to be set, since ScrollButton and ScrollableView come from the
            // current holder. The button is tinted with the app's corporate colour.
            ScrollButton.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);

            ScrollButton.Click -= ScrollButtonClick;
            ScrollButton.Click += ScrollButtonClick;
            ScrollButton.Visibility = ViewStates.Gone;

            // These subscriptions are not removed first, so running InitScroll again for the same
            // holder adds a second handler to each event.
            ScrollableView.Scrolled += UpdateScrollButton;

            ScrollableView.SizeChanged += UpdateFadeView;

            // After this reset, the following call matches the stored state and returns at once.
            // The button is already hidden by the Gone set above.
            currentScrollState = ScrollButtonState.None;

            UpdateScrollButton(currentScrollState);
        }

        private void InitKeyboard(IPracticeViewHolder vh)
        {
            // A missing provider, model, holder, keyboard or edit text leaves the keyboard unwired
            // without error.
            if (Provider == null || Provider.Model == null || vh == null || vh.CustomKeyboard == null || vh.EditText == null)
                return;

            if (Provider.Model.IsKeyboardSkipButtonEnabled)
            {
                // Skip on the keyboard is wired only when the model enables it; otherwise the
                // keyboard keeps whatever handler it had.
                vh.CustomKeyboard.OnSkipClick = Provider.OnSkipClick;
            }

            vh.CustomKeyboard.OnMicrophoneClick = Provider.OnMircophoneClick;

            // A null give-up handler leaves the keyboard's existing one in place.
            if (Provider.OnGiveUpClick != null)
            {
                vh.CustomKeyboard.OnGiveUpClick = Provider.OnGiveUpClick;
            }

            // The lambda reads Provider.OnEnterClick when pressed, so a handler assigned later is
            // still used and a null one does nothing. The other handlers are copied now instead.
            vh.CustomKeyboard.OnEnterClick = () => Provider.OnEnterClick?.Invoke();
            vh.CustomKeyboard.OnShowKeyboard = () =>
            {
                // Unless a correct answer was applied for debugging, showing the keyboard clears
                // the typed answer.
                if (!AppliedCorrectAnswerInDebug)
                {
                    vh.EditText?.SetAnswer("", false);
                    Log.Debug("PracticeAct controller", "## Answer EditText was not cleared OnShowKeyboard Event in DEBUG");
                }

                // Hides the retype button's container while typing. This needs the holder's
                // RetypeButton to have a parent view.
                var retypeBtnParent = vh.RetypeButton.Parent as View;
                if (retypeBtnParent.Visibility == ViewStates.Visible)
                {
                    retypeBtnParent.Visibility = ViewStates.Gone;
                }
            };
            vh.CustomKeyboard.RegisterEditText(vh.EditText);
        }

        private float hintTextSizeNormal;

        private void InitHintTitleAndDescriptionUi(IPracticeViewHolder vh)
        {
            FontsUtil.applyCustomFont(vh.HintTitle, FontsUtil.BaufraDemibold);
            FontsUtil.SetDefinitionTitleFontSize(vh.HintTitle);
            vh.HintTitle.Text = "";
            vh.HintContentDetails.Text = "";
        }

        private void OnSkip(object sender, EventArgs e)
        {
            Provider.OnSkipClick.Invoke();
        }

        /// <summary>
        /// Returns the cached view unless it is null or disposed, in which case a new one is
        /// inflated and stored in its slot.
        /// </summary>
        public View GetPage(int pos, ViewGroup container)
        {
            var view = pages[pos];
            if (view == null || view.IsDisposed())
            {
                view = ConstructPage(pos, container);
                pages[pos] = view;
            }
            return view;
        }

        /// <summary>
        /// Virtual so that a subclass can supply different layouts. Pages 5 and 6 both inflate
        /// multiple_choice_view, giving the multiple-choice and picture holders separate instances
        /// of the same layout. Unknown page numbers throw.
        /// </summary>
        public virtual View ConstructPage(int page, ViewGroup container)
        {
            var inflater = LayoutInflater.From(Provider.Activity);
            switch (page)
            {
                case 0:
                    return inflater.Inflate(Resource.Layout.activation_view, container, false);
                case 1:
                    return inflater.Inflate(Resource.Layout.gap_exersice_view, container, false);
                case 2:
                    return inflater.Inflate(Resource.Layout.flashcard_view, container, false);
                case 3:
                    return inflater.Inflate(Resource.Layout.flashcard_activation_view, container, false);
                case 4:
                    return inflater.Inflate(Resource.Layout.drag_and_drop, container, false);
                case 5:
                    return inflater.Inflate(Resource.Layout.multiple_choice_view, container, false);
                case 6:
                    return inflater.Inflate(Resource.Layout.multiple_choice_view, container, false);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// When true, the answer field is not cleared when the keyboard opens.
        /// </summary>
        public bool AppliedCorrectAnswerInDebug = false;

    }
}
