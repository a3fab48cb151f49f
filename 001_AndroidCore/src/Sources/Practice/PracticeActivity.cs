/*
 * Runs one practice session screen. OnCreate builds a PracticeViewModel from whichever pending
 * unit or book the application object holds, then clears those pending fields. It waits for the
 * root view to be shown, and from then on works through exercises one at a time. For each exercise
 * it asks the model to start it, picks a layout page and a setup routine for the exercise type,
 * and takes answers that are typed, tapped, picked from a grid, dragged or spoken. Every answer
 * path ends in StartExerciseAsyncIfNeeded, which finishes the session, shows a pending badge
 * first, or starts the next exercise. MainController owns the exercise views and the custom
 * keyboard and is created on first use, while HintsController and the nested
 * HintInteractionAdapter connect the hint panel to the keyboard, edit text and model. Failures in
 * the async steps go to HandleException, which cancels the session and shows a dialog that closes
 * the activity.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.Content.PM;
using System.Collections.Generic;
using Android.Graphics;
using Mobile.Core.ViewModel.Practice;
using SolvoVia;
using Mobile.Core.ViewModel.Dictionary;
using static SolvoVia.CoreFeedbackApi;
using Mobile.Tools;
using MobileBackend.UserData.Gamification;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Speech;
using MobileBackend.UserData;
using Mobile.Core.ViewModel.Statistics;
using Mobile.Core.ViewModel.Settings;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Keyboard;
using Mobile.Core.Tools;
using Android.Core.Sources.Screens.Dictionary;
using static Android.Core.Sources.Practice.Hints.HintPanelFragment;
using Android.Core.Sources.Practice.Controllers;
using Android.Core.Sources.Practice.Hints;
using Android.Core.Sources.Screens.Statistics;
using Android.Core.Sources.Screens.Practice;
using Android.Core.Sources.Base;
using Android.Core.Sources.Onboarding;
using MobileBackend.DictionaryApi;
using Android.Content.Res;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Screens;
using Mobile.Home;
using Mobile.Onboarding;
using Mobile.Practice;
using FirebaseEvent = Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent;

namespace Android.Core.Sources.Practice
{
    /// <summary>
    /// Portrait only, with the system soft keyboard kept hidden, because answers are typed on
    /// MainController.Keyboard; OnCreate sets the same soft input mode again once setup has
    /// finished.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden,
             Theme = "@style/PracticeTheme")]
    public class PracticeActivity : InitializerActivity, IFocusedViewProvider, IPracticeCallbacks
    {
        private Android.Graphics.Color mPrevScreenColor;
        /// <summary>
        /// Title saved by DealWithRemoveWordScreenDecorations before it swaps in the dictionary
        /// title, and put back when the decorations are removed.
        /// </summary>
        private string mPrevScreenTitle;
        private const string Tag = "PracticeAct";
        private const string MODEL_ID = "MODEL_ID";
        /// <summary>
        /// Used in two ways: as the vibration length in milliseconds, and as the delay before
        /// AddHintToList scrolls to a hint that is already shown.
        /// </summary>
        private const int vibrationDuration = 500;
        private static readonly string DictionaryTitle = Localized.Practice.Dictionary;
        /// <summary>
        /// Backing field for the MainController property, which fills it on first access.
        /// </summary>
        private MainController _Controller;
        protected HintsController HintsController;
        /// <summary>
        /// Set while an activation submit is being awaited, so a second tap on the sentence or on
        /// Continue cannot start a second submit; it is cleared both on success and in the catch
        /// block.
        /// </summary>
        private bool isSubmitInProgress;
        /// <summary>
        /// Last state requested from SetLoading; repeated calls with the same value return early so
        /// the progress dialog is not shown twice or dismissed twice.
        /// </summary>
        private bool loadingStatus;
        private IntelligentFeedbackView IntelligentFeedbackView;
        private View mFeedbackTransparentStub;
        private View mFeedbackDummyContainer;
        private View mIntelligentFeedbackLayout;
        /// <summary>
        /// Model and callback of the four-option hint panel, set together by
        /// SetFourOptionControlClickHandler; the option click listeners read both at click time, so
        /// they always use the latest panel shown.
        /// </summary>
        private MultipleChoiceHintViewModel mFourOptionModel;
        private ShowFourOptionsDialogDelegate mOptionClickHandler;
        /// <summary>
        /// Becomes true after the first pass of InitExerciseEditTextStuff, so the option click
        /// listeners are attached once per activity even though that method runs on every mode
        /// change.
        /// </summary>
        private bool mFourOptionClicksAttached;
        private ProgressDialogFrg mProgressDialogFrg;
        private LearnProgressWidget mProgressWidget;
        private ImageView mRemoveWordIcon;
        private ImageView mClosePracticeBtn;
        private View mRootView;

        private FrameLayout mContentFlipper;
        private TextView mScreenTitle;
        private Android.Views.Animations.Animation mSlideInAnim;
        private Android.Views.Animations.Animation mSlideOutAnim;
        private Android.Views.Animations.Animation mAnimationShake;
        private Android.Views.Animations.Animation mAnimationShakeVertical;
        private View mSummaryContainer;
        /// <summary>
        /// Sense model of the details screen that the info icon opens, kept while that screen is
        /// shown.
        /// </summary>
        private SenseViewModel mRidSenseModel;

        /// <summary>
        /// Task of the delayed automatic audio started in StartExerciseAsync; the playback itself
        /// is cancelled through shouldPayAudioHint rather than through this task.
        /// </summary>
        Task playingAudioTask;
        /// <summary>
        /// Guard used by OpenWrongOptionSense: it is reset to zero before a search, and only the
        /// first search callback gets past it to open a screen.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Created on the first dictionary search and reused for later ones.
        /// </summary>
        private DictionaryApi dictionaryApi;

        //Voice recording related vars
        LinearLayout recordingView;
        TextView dotsTextView;
        TextView listeningTextView;
        ImageView recordingImage;
        /// <summary>
        /// Null when no recognition is running; StartOrStopSpeechRecording uses this null state as
        /// its start/stop toggle, and StopSpeechRecognizer sets it back to null.
        /// </summary>
        private SpeechRecognizer speechRecognizer;
        /// <summary>
        /// Pending flag for the delayed automatic audio. OnStop, the start of a new exercise and an
        /// answer submit all clear it, so audio queued earlier does not play after those events.
        /// </summary>
        bool shouldPayAudioHint;
        /// <summary>
        /// Request code sent with the microphone permission request and matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        const int microphonePermissionRequestCode = 1;
        /// <summary>
        /// Keeps the AnimateDots loop running; StopSpeechRecognizer clears it, which ends the loop.
        /// </summary>
        bool isRecording;

        //flashcard_activation
        private void OpenFlashcardActivation()
        {
            // Translations are optional: when the hints model has no translation hint, the
            // null-conditional chain passes null together with the current sense.
            var translationVM = Model.HintsViewModel.GetViewModelByType(typeof(TranslationHintViewModel)) as TranslationHintViewModel;
            var translations = translationVM?.Model?.GetTranslations();
            var sense = Model.GetCurrentExerciseSense;
            var flashcardActivationFrg = Widgets.FlashcardActivationFrg.getInstance(new SenseViewModel(sense, translations));
            // Replace, rather than add, so each presentation card takes the place of the previous
            // fragment in flashcard_activation_layout, with a fade between them.
            SupportFragmentManager.BeginTransaction()
                                  .SetCustomAnimations(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out)
                                  .Replace(Resource.Id.flashcard_activation_layout, flashcardActivationFrg, null)
                                  .Commit();

            InitTapWordMechanism(flashcardActivationFrg, 1000);
        }

        //flashcard
        private void ClearFlashcardContent()
        {
            // Empties the list of hint views on the flashcard so the next card starts without any;
            // HintInteractionAdapter.ClearAllFlashcardHints calls this.
            MainController.FlashcardViewHolder.HintsListContainer.RemoveAllViews();
        }

        /// <summary>
        /// Keeps at most one hint view per hint type on the flashcard. A new type gets a
        /// FlashcardHintView appended, while a type that is already shown scrolls to the existing
        /// view instead of adding another.
        /// </summary>
        private void AddHintToList(IHintViewModel hint)
        {
            var existingHint = AlreadyInList(hint);
            if (existingHint == null)
            {
                Log.Debug(Tag, "## Adding Hint: " + hint);
                var hintView = new FlashcardHintView(this, hint);
                if (hint is ImageHintViewModel imageHint)
                {
                    // Image hints open the picture dialog when tapped; LoadImageAsync is called on
                    // each tap and its task is passed on unawaited.
                    hintView.Click += (sender, args) => ShowPicture(imageHint.LoadImageAsync());
                }
                MainController.FlashcardViewHolder.HintsListContainer.AddView(hintView);
            }
            else
            {
                // A repeated hint scrolls to the existing view after vibrationDuration, that is
                // 500 ms.
                ScrollToChild(existingHint, vibrationDuration);
            }
        }

        private void ScrollToChild(View child, int delay)
        {
            // The scroll is posted to the child so it runs on the UI thread after the delay;
            // child.Top is the child's offset inside its parent, the hints list container.
            child.PostDelayed(() =>
            {
                MainController.FlashcardViewHolder.ScrollableView.SmoothScrollTo(0, child.Top);

            }, delay);
        }

        /// <summary>
        /// Scans the hint list from the top and returns the first view whose hint type equals the
        /// type FlashcardHintView.DefineHintType gives for the new hint, or null when there is
        /// none.
        /// </summary>
        private FlashcardHintView AlreadyInList(IHintViewModel hint)
        {
            var childCount = MainController.FlashcardViewHolder.HintsListContainer.ChildCount;
            for (var i = 0; i < childCount; ++i)
            {
                var hintView = MainController.FlashcardViewHolder.HintsListContainer.GetChildAt(i) as FlashcardHintView;
                var viewHintType = hintView?.GetHintType();

                var hintType = FlashcardHintView.DefineHintType(hint);
                if (viewHintType == hintType)
                {
                    return hintView;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs when an animation ends and moves the content up so the bottom of the edit text sits
        /// above the part of the feedback view that covers the screen. Example: screen height 2000,
        /// feedback view 900 high with a transparent stub of 300, so the visible part starts at
        /// 2000 - 600 = 1400; an edit text at y 1350 that is 100 high gives an offset of 50, and
        /// the content moves up 50 px.
        /// </summary>
        private void TranslateFlashCardContent(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs e)
        {
            if (MainController.EditText == null) return;

            int[] location = new int[2];
            MainController.EditText.GetLocationOnScreen(location);
            int editTextY = location[1];

            int screenHeight = Utils.Utils.GetScreenDimens(this)[1];
            int feedbackContainerY = screenHeight - (IntelligentFeedbackView.MeasuredHeight - mFeedbackTransparentStub.MeasuredHeight);
            int offset = (editTextY - feedbackContainerY + MainController.EditText.MeasuredHeight);

            // A zero or negative offset means the edit text is already clear of the feedback, so
            // nothing is moved.
            if (offset <= 0) return;

            // A duration of 0 applies the translation at once instead of animating it.
            mContentFlipper.Animate().SetDuration(0).TranslationY(-offset).Start();
        }

        /// <summary>
        /// Created lazily through the virtual ConstructController, so a subclass can supply its own
        /// controller; every use below goes through this property.
        /// </summary>
        protected MainController MainController => _Controller ?? (_Controller = ConstructController());
        public bool IsRemoveWordScreenShown { get; private set; }
        private TextView[] FourOptionControls { get; set; }
        private LinearLayout FourOptionHintContainer { get; set; }

        public PracticeViewModel Model { get; set; }
        public FeedbackViewModel FeedbackViewModel { get; private set; }
        /// <summary>
        /// IsFlashCard covers easy and normal sense cards. IsFlashCardEasy reduces to IsSenseEasy,
        /// and IsGapEx leaves out gap exercises that are activations.
        /// </summary>
        private bool IsFlashCard => Model.IsSenseEasy || Model.IsSenseNormal;
        private bool IsFlashCardActivation => Model.IsSensePresentation;
        private bool IsFlashCardEasy => IsFlashCard && Model.IsSenseEasy;
        private bool IsGapEx => Model.IsGapExercise && !Model.IsActivation;
        /// <summary>
        /// The remove icon invokes this while a presentation card is shown; nothing in this class
        /// assigns it.
        /// </summary>
        public Action RemoveWordFromflashcardActivation { get; set; }

        //IPracticeCallbacks
        Action IPracticeCallbacks.OnSkipClick => OnSkipClick;
        Action IPracticeCallbacks.OnGiveUpClick => OnGiveUpClick;
        /// <summary>
        /// Wraps the async OnEnterClick so the interface can expose a plain Action; errors are
        /// caught inside SubmitExerciseAnswerAsync.
        /// </summary>
        Action IPracticeCallbacks.OnEnterClick => async () => await OnEnterClick();
        Action IPracticeCallbacks.OnMircophoneClick => OnMicrophoneClick;

        public View ContentContainer { get; private set; }

        public FragmentActivity Activity => this;

        /// <summary>
        /// Always returns the exercise edit text, whichever view actually has focus.
        /// </summary>
        public EditText GetFocusedView()
        {
            return MainController.EditText;
        }

        /// <summary>
        /// Returns the same root view whichever fragment is passed in.
        /// </summary>
        protected override ViewGroup GetRootViewGroup(Android.Support.V4.App.Fragment currFrg = null)
        {
            return (ViewGroup)mRootView;
        }

        protected override int GetContainerForDictionaryId()
        {
            return Resource.Id.root;
        }

        protected virtual int GetLayoutId()
        {
            return Resource.Layout.practice_act;
        }

        protected virtual MainController ConstructController()
        {
            return new MainController(this);
        }

        /// <summary>
        /// Setup order matters. The layout is set before the awaited initialization, views are
        /// looked up after it, and HintsController is built before InitPracticeUi because
        /// InitPracticeUi subscribes to it. Because the method is async void, the activity
        /// lifecycle goes on while these awaits are pending.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            // base.OnCreate receives null, so no saved instance state is passed to the base class.
            bundle = null;
            base.OnCreate(bundle);

            HideNavigationBar();

            SetContentView(GetLayoutId());
            await Main.InitializeIfNeeded();

            mRootView = FindViewById(Resource.Id.root);
            ContentContainer = FindViewById(Resource.Id.content_container);

            mProgressDialogFrg = new ProgressDialogFrg();

            PracticeViewModel practiceModel;

            FirebaseEvent fbNamespace;

            // A pending unit wins over a pending book, and a book wins over the general session;
            // the Firebase event records which source started the practice.
            if (mainApp.PendingUnit != null)
            {
                fbNamespace = FirebaseEvent.StartPracticeFromUnit;
                practiceModel = new PracticeViewModel(mainApp.PendingUnit);
            }
            else if (mainApp.PendingPracticeBook != null)
            {
                // Personal dictionary and coursebook books are told apart only for the event name;
                // both build the model the same way.
                fbNamespace = mainApp.PendingPracticeBook is PersonalDictionaryViewModel ?
                    FirebaseEvent.StartPracticeFromHomePersonalDictionary :
                    FirebaseEvent.StartPracticeFromHomeCoursebook;

                practiceModel = new PracticeViewModel(mainApp.PendingPracticeBook);
            }
            else
            {
                fbNamespace = FirebaseEvent.StartPracticeFromHomeGeneral;
                practiceModel = new PracticeViewModel();
            }

            FirebaseEventLogger.LogEvent(fbNamespace);

            practiceModel.ShouldNavigateHome = mainApp.NavigateHome;

            // The pending selections are cleared once they have been read, so a later practice
            // start does not pick them up again.
            mainApp.PendingUnit = null;
            mainApp.PendingPracticeBook = null;
            mainApp.NavigateHome = false;

            Model = practiceModel;
            Model.IsAndroid = true;

            mContentFlipper = FindViewById<FrameLayout>(Resource.Id.practice_content_flipper);

            // Session tooltips stay locked while the user's XP is below the onboarding minimum;
            // OnDestroy unlocks them again.
            OnboardingManager.PracticeSessionTooltipsLocked = Model.UserXP < OnboardingManager.XPMinValue;

            HintsController = new HintsController(this, Model);
            InitPracticeUi();
            // Exercises are initialized, and the first one started, before the tap-word mechanism
            // is set up with no fragment.
            await InitializeExercisesAsync();
            InitTapWordMechanism(null);

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Cancels any automatic audio still waiting in PlayAudioHintAfterDelay.
            shouldPayAudioHint = false;

            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Stopped,
                        Tag);
        }

        protected override void OnStart()
        {
            base.OnStart();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Started,
                       Tag);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnboardingManager.PracticeSessionTooltipsLocked = false;

            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Activity_Destroyed,
                Tag);

            Utils.Utils.UnbindDrawables(mRootView);

            // The recognizer is destroyed first, then StopSpeechRecognizer clears the recording
            // flag and the field, and Nullify drops the remaining view references.
            speechRecognizer?.Destroy();
            StopSpeechRecognizer();
            Nullify();
        }

        protected override void OnPause()
        {
            // Resets the tooltip flag so the next page can show a tooltip.
            OnboardingManager.PageDidPresentATooltip = false;
            base.OnPause();
        }

        /// <summary>
        /// Keeps the edit text able to hold a cursor and selection without opening the system
        /// keyboard, since input comes from the custom keyboard. The branch depends on the API
        /// level.
        /// </summary>
        private static void DisableSoftInputFromAppearing(EditText editText)
        {
            if (editText == null) return;

            // Simple exception to use TextView.SetRawInputType()
            // http://stackoverflow.com/questions/13614101/fatal-crash-focusable-and-clickable-cannot-be-true#comment18798809_13614101
            if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
            {
                editText.SetRawInputType(Android.Text.InputTypes.ClassText);
                editText.SetTextIsSelectable(true);
            }
            else
            {
                editText.SetRawInputType(Android.Text.InputTypes.Null);
                editText.Focusable = true;
            }
        }

        public HintDetailsPanel CreateHintDetailsPanel()
        {
            var panel = new HintDetailsPanel(MainController.HintContentPanel);
            // The details panel is locked for presentation, easy and normal sense cards, and also
            // when there is no model.
            panel.SetVisibilityLockFunction(() => Model == null || (Model.IsSensePresentation || Model.IsSenseEasy || Model.IsSenseNormal));
            return panel;
        }

        /// <summary>
        /// One-time wiring of the screen: the header icons, hint routing, feedback view,
        /// four-option panel and recording view. Per-exercise setup happens later in
        /// SetUpLearningStyle.
        /// </summary>
        private void InitPracticeUi()
        {
            mScreenTitle = FindViewById<TextView>(Resource.Id.title);
            FontsUtil.applyCustomFont(mScreenTitle, FontsUtil.BaufraMedium);

            mRemoveWordIcon = FindViewById<ImageView>(Resource.Id.remove_word);
            // The same icon does two jobs: trash on presentation cards, where it removes the word,
            // and info on other cards, where it opens the sense details; UpdateRemoveWordIcon
            // keeps the image in step.
            mRemoveWordIcon.Click += (sender, args) =>
            {
                if (IsFlashCardActivation)
                {
                    RemoveWordFromflashcardActivation();
                }
                else
                {
                    OpenSenseDetailsScreen();
                }
            };
            // The icon follows the model's CanRemoveWord flag whenever the model raises the change
            // event.
            Model.OnCanRemoveWordChanged += (sender, args) => ChangeRemoveWordButtonVisibility(Model.CanRemoveWord);

            mClosePracticeBtn = FindViewById<ImageView>(Resource.Id.close_practice);
            // The close button goes through OnBackPressed, so the user gets the same confirmation
            // dialog as with the back key.
            mClosePracticeBtn.Click += (a, b) => OnBackPressed();

            Model.OnUseHint = MainController.OnUseHint;
            // After every submitted answer the hints view model is reset with null.
            Model.OnSubmitAnswer += (a, b) => HintsController.UpdateHintsViewModel(null);

            mProgressWidget = FindViewById<LearnProgressWidget>(Resource.Id.session_progress);
            IntelligentFeedbackView = FindViewById<Widgets.IntelligentFeedbackView>(Resource.Id.feedback_container);
            IntelligentFeedbackView.OnFeedbackPressed = PresentReportFeedbackFragment;
            mFeedbackTransparentStub = FindViewById(Resource.Id.feedback_transparent_stub);
            mFeedbackDummyContainer = FindViewById(Resource.Id.feedback_dummy);
            mIntelligentFeedbackLayout = FindViewById(Resource.Id.intelligent_feedback_layout);
            // Called with null, so this returns at once; FeedbackViewModel stays unset until an
            // answer produces feedback.
            InitFeedback(null);

            mSummaryContainer = FindViewById(Resource.Id.summary_container);

            FourOptionHintContainer = FindViewById<LinearLayout>(Resource.Id.multipleoption_container);
            var ChooseAnswerLabel = FindViewById<TextView>(Resource.Id.labelChooseAnswer);
            ChooseAnswerLabel.Text = Localized.Practice.ChooseCorrectAnswer;

            FontsUtil.applyCustomFont(ChooseAnswerLabel, FontsUtil.BaufraMedium);
            // The order A, B, C, D matches the option index that the click listeners pass to
            // mFourOptionModel.GetOption.
            FourOptionControls = new[]
            {
                FourOptionHintContainer.FindViewById<TextView>(Resource.Id.optionA),
                FourOptionHintContainer.FindViewById<TextView>(Resource.Id.optionB),
                FourOptionHintContainer.FindViewById<TextView>(Resource.Id.optionC),
                FourOptionHintContainer.FindViewById<TextView>(Resource.Id.optionD),
            };

            dotsTextView = FindViewById<TextView>(Resource.Id.dots_text);
            FontsUtil.SetPracticeHeaderFontSize(dotsTextView);
            FontsUtil.applyCustomFont(dotsTextView, FontsUtil.BaufraDemibold);

            listeningTextView = FindViewById<TextView>(Resource.Id.listening_text);
            FontsUtil.SetPracticeHeaderFontSize(listeningTextView);
            FontsUtil.applyCustomFont(listeningTextView, FontsUtil.BaufraDemibold);
            listeningTextView.Text = Localized.Practice.Listening;

            recordingView = FindViewById<LinearLayout>(Resource.Id.recording_view);

            recordingImage = FindViewById<ImageView>(Resource.Id.recording_image);

            // Tints the recording image with the primary corporate colour.
            recordingImage.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);

            // Tapping the recording view stops a running recording, or starts one when none is
            // running.
            recordingView.Click += (sender, e) => StartOrStopSpeechRecording();
        }

        /// <summary>
        /// Runs on every mode change. Activation and one-tap exercises only hook Continue
        /// (RetypeBtn) to TapNextCard, and presentation cards skip even that; typed exercises get
        /// their edit text, give-up, retype and four-option wiring.
        /// </summary>
        private void InitExerciseEditTextStuff()
        {
            if (Model.IsActivation || Model.IsOneTapExercise)
            {
                if (!Model.IsSensePresentation)
                {
                    MainController.RetypeBtn.Click += async (a, b) => await TapNextCard();
                }
                return;
            }

            // The edit text is hidden here; SetUpPracticeStyle and SetUpFlashcardStyle make it
            // visible again for the modes that type.
            if (MainController.EditText != null)
            {
                MainController.EditText.Visibility = ViewStates.Gone;
            }

            DisableSoftInputFromAppearing(MainController.EditText);

            FontsUtil.applyCustomFont(MainController.EditText, FontsUtil.BaufraDemibold);
            FontsUtil.SetPracticeHeaderFontSize(MainController.EditText);

            if (Model.IsKeyboardSkipButtonEnabled)
            {
                // Removing the handler before adding it keeps exactly one subscription across
                // repeated mode changes.
                MainController.EditText.TextChanged -= OnExerciseEditTextChanged;
                MainController.EditText.TextChanged += OnExerciseEditTextChanged;
            }

            MainController.FlashcardViewHolder.GiveupHintIcon.Click += (sender, args) =>
            {
                GiveUpIconClick();
            };

            if (MainController.RetypeBtn != null)
            {
                // Retype clears the shown answer, hides the button row and, for gap exercises,
                // puts the give-up span back into the empty field.
                MainController.RetypeBtn.Click += (sender, e) =>
                {
                    MainController.EditText.PerformClick();
                    MainController.EditText.SetAnswer("");
                    ChangeRetypeButtonVisibility(false);
                    InitGapGiveUpIfNeed();
                };
            }

            // The flag in the loop condition means listeners are attached only on the first call;
            // later calls skip the whole loop.
            for (var i = 0; i < FourOptionControls.Length && !mFourOptionClicksAttached; i++)
            {
                var control = FourOptionControls[i];
                FontsUtil.applyCustomFont(control, FontsUtil.BaufraDemibold);
                var index = i;
                control.Click += (sender, args) =>
                    {
                        // The option is read from whatever model is current when the user taps,
                        // and the letter becomes the answer before the panel's callback runs.
                        var letter = mFourOptionModel.GetOption(index);

                        MainController.EditText.SetAnswer(letter);

                        if (mOptionClickHandler != null && mFourOptionModel != null)
                        {
                            mOptionClickHandler(mFourOptionModel, index);
                        }
                    };
            }

            mFourOptionClicksAttached = true;

            // A new exercise starts without the correct answer shown.
            Model.CorrectAnswerWasShown = false;
        }

        /// <summary>
        /// Skip mode is on only while the answer is empty. For example, "" turns the key into skip
        /// and "a" turns it back into answer. The answer key is always enabled here and continue is
        /// disabled.
        /// </summary>
        private void OnExerciseEditTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            MainController.Keyboard?.SetSkipModeEnabled(MainController.EditText.GetAnswerToSubmit.Length == 0);
            MainController.Keyboard?.SetAnswerKeyEnabled(true);
            MainController.Keyboard?.SetContinueKeyEnabled(false);
        }

        /// <summary>
        /// The give-up span is shown only while there is nothing to submit, and the first typed
        /// character hides it.
        /// </summary>
        private void HandleGiveUpIconVisibility(object sender, Android.Text.TextChangedEventArgs e)
        {
            var showGiveupIcon = MainController.EditText.GetAnswerToSubmit.Length == 0;
            MainController.EditText.ShowGiveupSpan(showGiveupIcon);
        }

        public void ChangeRemoveWordButtonVisibility(bool visible)
        {
            // Invisible, not Gone, so the title layout keeps its place when the icon hides.
            mRemoveWordIcon.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;

            if (visible)
            {
                // The tooltip matches the icon's role: the remove button on presentation cards,
                // the info button on other cards.
                var tooltipItem = IsFlashCardActivation ? BaseOnboardingItem.Practice.RemoveButton : BaseOnboardingItem.Practice.InfoButton;
                Log.Debug(Tag, "### Try to show Tooltip: " + (IsFlashCardActivation ? "TRASH" : "INFO"));
                OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(tooltipItem, mRemoveWordIcon));
            }
        }

        /// <summary>
        /// Opens the details of the current exercise's sense. On dismiss it checks whether the
        /// sense is still in practice; when it is not, for example because it was removed on that
        /// screen, the feedback panel is hidden and the session moves on.
        /// </summary>
        private void OpenSenseDetailsScreen()
        {
            MainController?.EditText?.ClearFocus();
            mRidSenseModel = new SenseViewModel(Model.GetCurrentExerciseSense, Model.PracticeSession);
            var senseDetailsFrg = new Screens.Dictionary.SenseFragment() { SenseViewModel = mRidSenseModel };
            senseDetailsFrg.OnDismiss = async () =>
            {
                var uiProgressStatus = await Model.GetCurrentExerciseSense.GetUiProgressStatus();
                if (uiProgressStatus == UiProgressStatus.NOT_IN_PRACTICE)
                {
                    HideFeedbackContainer();
                    await StartExerciseAsyncIfNeeded();
                }
            };

            PresentFragment(senseDetailsFrg);
        }

        /// <summary>
        /// Switches the header between exercise mode and dictionary mode. Going in saves the title,
        /// shows the dictionary title with 10 dp of vertical padding and hides progress and the
        /// remove icon; coming out restores them and clears IsRemoveWordScreenShown.
        /// </summary>
        private void DealWithRemoveWordScreenDecorations(bool decorationsIn)
        {
            if (decorationsIn)
            {
                mPrevScreenTitle = mScreenTitle.Text;
                mScreenTitle.Text = DictionaryTitle;
                var padding = Utils.Utils.DpToPx(this, 10);
                ((View)mScreenTitle.Parent).SetPadding(0, padding, 0, padding);

                mProgressWidget.Visibility = ViewStates.Gone;
                ChangeRemoveWordButtonVisibility(false);

                IsRemoveWordScreenShown = true;
            }
            else
            {
                mProgressWidget.Visibility = ViewStates.Visible;
                mScreenTitle.Text = mPrevScreenTitle;
                ((View)mScreenTitle.Parent).SetPadding(0, 0, 0, 0);
                ChangeRemoveWordButtonVisibility(true);

                IsRemoveWordScreenShown = false;
            }
        }

        /// <summary>
        /// Entry point for the first exercise, and for returning from the summary. An uninitialized
        /// model is initialized and then asked for a new exercise; an initialized model restores
        /// its current exercise instead of starting another.
        /// </summary>
        public async Task InitializeExercisesAsync(bool fromSummary = false)
        {
            try
            {
                SetLoading(true);

                // Polls every 50 ms until the root view is on screen, so the view setup below runs
                // against a layout that is showing.
                do
                {
                    await Task.Delay(50);
                }
                while (!mRootView.IsShown);

                if (!Model.IsInitialized)
                {
                    await Model.InitializeAsync();
                    await StartExerciseAsync(false, fromSummary);
                }
                else
                {
                    await StartExerciseAsync(true, fromSummary);
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// The per-exercise pipeline. It clears pending audio and tooltip state, starts or restores
        /// the exercise, and either finishes a force-finished session or rebuilds the mode, hints,
        /// text and header, then hides loading and queues automatic audio.
        /// </summary>
        private async Task StartExerciseAsync(bool isRestored = false, bool fromSummary = false)
        {
            try
            {
                shouldPayAudioHint = false;
                OnboardingManager.PageDidPresentATooltip = false;

                SetLoading(true);

                if (MainController.EditText != null)
                {
                    // The give-up text handler is removed on every start; InitGapGiveUpIfNeed adds
                    // it back only for gap exercises that have a give-up hint.
                    MainController.EditText.TextChanged -= HandleGiveUpIconVisibility;
                }
                MainController.AppliedCorrectAnswerInDebug = false;

                if (!isRestored)
                {
                    // A restored exercise skips this step, so the model keeps its current exercise
                    // instead of advancing.
                    await Model.StartExerciseAsync();
                    // Waits until the app is visible before changing the UI for the new exercise.
                    await ActivityLifecycleCallbacks.IsAppVisible();
                }
                else if (Model.IsOnSummaryScreen)
                {
                    PresentSummaryController(false);
                }

                if (fromSummary)//using from close summary screen
                {
                    // After the summary closes, the hints controller gets the model again.
                    HintsController.UpdatePracticeModel(Model);
                }

                if (Model.IsForceFinished)
                {
                    await FinishPracticeSessionAsync();
                }
                else
                {
                    await ReloadLearningMode();

                    // Presentation and one-tap exercises have no hint panel or skip button, so
                    // this setup is skipped for them.
                    if (!Model.IsSensePresentation && !Model.IsOneTapExercise)
                    {
                        UpdateHints();
                        HintsController.PresentDefaultHint();
                        ShowOrHideSkipButton();
                    }

                    // Activation exercises have no edit text to restore, fill or give up on.
                    if (!Model.IsActivation)
                    {
                        MainController.Keyboard?.RestoreKeyboardLayout();
                        UpdateExerciseTextFromModel();
                        ActivateGiveUpIfNeed();
                        InitGapGiveUpIfNeed();
                    }

                    if (Model.IsTapTheWord)
                    {
                        UpdateActivationTextFromModel();
                    }

                    // Shows a pending badge without waiting for it; the empty completion means
                    // nothing more happens when the dialog closes.
                    PresentBadgeControllerIfNeeded(() => { });
                    UpdateScreenHeaderUi();
                }

                SetLoading(false);

                // Presentation and one-tap exercises play their audio automatically when the
                // setting allows it, after the delay in PlayAudioHintAfterDelay.
                if (SettingsViewModel.AllowAutomaticAudio)
                {
                    if (Model.IsSensePresentation || Model.IsOneTapExercise)
                    {
                        playingAudioTask = PlayAudioHintAfterDelay();
                        shouldPayAudioHint = true;
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Delay in milliseconds before the automatic audio of a presentation or one-tap exercise
        /// plays.
        /// </summary>
        int audioDelay = 500;
        // To avoid weird very noticeable transition between the black key and the sentence
        private async Task PlayAudioHintAfterDelay()
        {
            // The flag is checked after the delay, so a stop, submit or new exercise during that
            // time cancels playback; the flag is cleared either way.
            await Task.Delay(audioDelay);

            if (shouldPayAudioHint == true)
            {
                MainController.PlayVerticalHintAudio();
            }

            shouldPayAudioHint = false;
        }

        /// <summary>
        /// Only the down action counts. Once the correct word has been activated, any tap moves to
        /// the next card; before that, a tap at character offset above 0 is checked as a word and
        /// offset 0 is ignored. The touch is consumed in both cases.
        /// </summary>
        private async void ActivationTextOnTouch(object sender, View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Down)
            {
                var index = TextViewUtil.GetOffsetForPosition(sender as TextView, args.Event.GetX(), args.Event.GetY());
                if (Model.IsActivatedCorrectAnswer)
                {
                    await TapNextCard();
                }
                else if (index > 0)
                {
                    await TapWord(index);
                }

                args.Handled = true;
            }
        }

        private async Task TapNextCard()
        {
            await SubmitActivationWithAnimation();
        }

        /// <summary>
        /// Shows loading, hides the intelligent hint left from the previous exercise, and sets up
        /// the layout for the model's current exercise type.
        /// </summary>
        private async Task ReloadLearningMode()
        {
            SetLoading(true);
            HideIntelligentHint();
            var mode = Model.CurrentExerciseType;
            await SetUpLearningStyle(mode);
        }

        /// <summary>
        /// A full rebuild happens when the mode changes, and always for presentation and one-tap
        /// cards. For example, two gap exercises in a row take the else branch and only show the
        /// keyboard again. Order matters: CurrentMode is set before FlipContent, which picks the
        /// page from it.
        /// </summary>
        private async Task SetUpLearningStyle(UiExerciseType mode)
        {
            if (MainController.CurrentMode != mode || IsFlashCardActivation || Model.IsOneTapExercise)
            {
                MainController.CurrentMode = mode;

                FlipContent();

                InitExerciseEditTextStuff();

                switch (mode)
                {
                    case UiExerciseType.TAP_THE_WORD:
                        SetUpActivationStyle();
                        break;

                    case UiExerciseType.MULTIPLE_CHOICE:
                    case UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT:
                        await SetUpMuiltipleChoiceStyle();
                        break;

                    case UiExerciseType.PICTURE_MULTIPLE_CHOICE:
                        await SetUpImageDistractorsStyle();
                        break;

                    case UiExerciseType.DRAG_AND_DROP:
                        await SetUpDragAndDropStyle();
                        break;

                    case UiExerciseType.GAP_EXERCISE:
                        SetUpPracticeStyle();
                        break;

                    case UiExerciseType.SENSE_CARD_NORMAL:
                    case UiExerciseType.SENSE_CARD_EASY:
                        await SetUpFlashcardStyle();
                        break;

                    case UiExerciseType.SENSE_CARD_PRESENTATION:
                        SetUpFlashcardActivationStyle();
                        OpenFlashcardActivation();
                        break;

                    // An unknown mode throws; StartExerciseAsync catches the exception and cancels
                    // the session.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, "Current mode is not initialized");
                }
            }
            else if (IsGapEx || IsFlashCard)
            {
                // Same gap or flashcard mode as before: the views stay, only the keyboard is shown
                // again, and easy cards rerun their flashcard setup.
                MainController.Keyboard?.showCustomKeyboard(MainController.EditText);

                if (mode == UiExerciseType.SENSE_CARD_EASY)
                {
                    await SetUpFlashcardStyle();
                }
            }
        }

        /// <summary>
        /// Skip and Retype share the button row. When skip is enabled the row is made visible and
        /// Skip replaces Retype; otherwise Retype is shown and the row keeps its current
        /// visibility.
        /// </summary>
        private void ShowOrHideSkipButton()
        {
            if (Model.IsActivationSkipButtonEnabled)
            {
                ((View)MainController.SkipBtn.Parent).Visibility = ViewStates.Visible;
                MainController.SkipBtn.Visibility = ViewStates.Visible;
                MainController.RetypeBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                MainController.SkipBtn.Visibility = ViewStates.Gone;
                MainController.RetypeBtn.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Puts exactly one controller page into the flipper for the current mode: 0 tap the word,
        /// 1 gap, 2 easy or normal sense card, 3 presentation, 4 drag and drop, 5 multiple choice
        /// with or without audio prompt, 6 picture choice. A mode not listed leaves the flipper
        /// empty.
        /// </summary>
        private void FlipContent()
        {
            mContentFlipper.RemoveAllViews();

            switch (MainController.CurrentMode)
            {
                case UiExerciseType.TAP_THE_WORD:
                    mContentFlipper.AddView(MainController.GetPage(0, mContentFlipper));
                    break;

                case UiExerciseType.GAP_EXERCISE:
                    mContentFlipper.AddView(MainController.GetPage(1, mContentFlipper));
                    Log.Debug(Tag, "## Content switched to "
                    + (MainController.CurrentMode == UiExerciseType.GAP_EXERCISE ? "GAP_SENTENCE" : "SENTENCE_ACTIVATION"));
                    break;

                case UiExerciseType.SENSE_CARD_NORMAL:
                case UiExerciseType.SENSE_CARD_EASY:
                    mContentFlipper.AddView(MainController.GetPage(2, mContentFlipper));
                    Log.Debug(Tag, "## Content switched to FLASHCARD");
                    break;

                case UiExerciseType.SENSE_CARD_PRESENTATION:
                    mContentFlipper.AddView(MainController.GetPage(3, mContentFlipper));
                    Log.Debug(Tag, "## Content switched to FLASHCARD_ACTIVATION");
                    break;

                case UiExerciseType.DRAG_AND_DROP:
                    mContentFlipper.AddView(MainController.GetPage(4, mContentFlipper));
                    break;

                case UiExerciseType.MULTIPLE_CHOICE:
                case UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT:
                    mContentFlipper.AddView(MainController.GetPage(5, mContentFlipper));
                    break;

                case UiExerciseType.PICTURE_MULTIPLE_CHOICE:
                    mContentFlipper.AddView(MainController.GetPage(6, mContentFlipper));
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the grid with a new adapter for the model's options, and swaps the click
        /// handler instead of adding a second one. The scroll is set up only after
        /// verticalScrollDelay, so the new content has been laid out first.
        /// </summary>
        private async Task SetUpMuiltipleChoiceStyle()
        {
            Log.Debug(Tag, "## Setting up MultipleChoice style..");
            SetUpBottomAndTopButtons();
            MainController.InitScroll();

            await MainController.MultipleChoiceViewHolder.VerticalHintsHolder.Reload(Model);

            MainController.MultipleChoiceViewHolder.OptionsGridView.Adapter =
                new MultipleChoiceGridViewAdapter(this, Model.MultipleChoiceOptions, Model.IsSingleWordExercise);
            (MainController.MultipleChoiceViewHolder.OptionsGridView.Adapter as BaseAdapter).NotifyDataSetChanged();
            MainController.MultipleChoiceViewHolder.OptionsGridView.Enabled = true;
            MainController.MultipleChoiceViewHolder.OptionsGridView.SetVerticalSpacing(MultipleChoiceCell.Spacing);
            MainController.MultipleChoiceViewHolder.OptionsGridView.SetHorizontalSpacing(MultipleChoiceCell.Spacing);
            MainController.MultipleChoiceViewHolder.OptionsGridView.ItemClick -= OptionsGridViewOnItemClick;
            MainController.MultipleChoiceViewHolder.OptionsGridView.ItemClick += OptionsGridViewOnItemClick;

            await Task.Delay(verticalScrollDelay);
            MainController?.ScrollableView?.InitScroll();
        }

        private async Task SetUpImageDistractorsStyle()
        {
            Log.Debug(Tag, "## Setting up ImageDistractors style..");
            SetUpBottomAndTopButtons();
            MainController.InitScroll();

            await MainController.ImageDistractorsViewHolder.VerticalHintsHolder.Reload(Model);

            var layoutParams =
                MainController.ImageDistractorsViewHolder.OptionsGridView.LayoutParameters as LinearLayout.LayoutParams;

            // The grid height is the screen height divided by 2.5, truncated; a 2000 px screen
            // gives an 800 px grid.
            layoutParams.Height = (int)(Resources.System.DisplayMetrics.HeightPixels / 2.5);
            MainController.ImageDistractorsViewHolder.OptionsGridView.LayoutParameters = layoutParams;

            MainController.ImageDistractorsViewHolder.OptionsGridView.SetVerticalSpacing(ImageDistractorsCell.Spacing);
            MainController.ImageDistractorsViewHolder.OptionsGridView.SetHorizontalSpacing(ImageDistractorsCell.Spacing);
            MainController.ImageDistractorsViewHolder.OptionsGridView.Invalidate();
            MainController.ImageDistractorsViewHolder.VerticalHintsHolder.Invalidate();
            RootView.Invalidate();

            MainController.ImageDistractorsViewHolder.OptionsGridView.Adapter =
                new ImageDistractionsGridViewAdapter(this, Model.ImageDistractorsOptions, Model.IsSingleWordExercise);
            (MainController.ImageDistractorsViewHolder.OptionsGridView.Adapter as BaseAdapter).NotifyDataSetChanged();
            MainController.ImageDistractorsViewHolder.OptionsGridView.Enabled = true;
            MainController.ImageDistractorsViewHolder.OptionsGridView.ItemClick -= ImageDistractorsGridViewOnItemClick;
            MainController.ImageDistractorsViewHolder.OptionsGridView.ItemClick += ImageDistractorsGridViewOnItemClick;

            await Task.Delay(verticalScrollDelay);
            MainController?.ScrollableView?.InitScroll();
        }

        /// <summary>
        /// Drops count only when they land on the combined container; drag events that reach the
        /// root make the dragged snippet visible again. The snippet list is refilled from the
        /// randomized snippets, and the result text and word count are reset for the new exercise.
        /// </summary>
        private async Task SetUpDragAndDropStyle()
        {
            Log.Debug(Tag, "## Setting up DragAndDrop style..");
            SetUpBottomAndTopButtons();
            MainController.InitScroll();

            await MainController.DragAndDropViewHolder.VerticalHintsHolder.Reload(Model);

            MainController.DragAndDropViewHolder.CombinedContainerView.Drag -= ViewOnDrag;
            MainController.DragAndDropViewHolder.CombinedContainerView.Drag += ViewOnDrag;
            RootView.Drag -= ViewOnDrag;
            RootView.Drag += ViewOnDrag;
            MainController.DragAndDropViewHolder.SnippetsView.TryAddingSnippet -= TryAddingSnippet;
            MainController.DragAndDropViewHolder.SnippetsView.TryAddingSnippet += TryAddingSnippet;
            MainController.DragAndDropViewHolder.SnippetsView.RemoveAll();
            MainController.DragAndDropViewHolder.SnippetsView.AddSnippets(Model.RandomizedSnippets);
            MainController.DragAndDropViewHolder.SnippetsView.Invalidate();

            MainController.DragAndDropViewHolder.ResultTextView.Text = string.Empty;
            MainController.DragAndDropViewHolder.ResultTextView.Invalidate();
            MainController.DragAndDropViewHolder.CombinedContainerView.Invalidate();

            MainController.SetUpDragAndDropViewInstructionButton();
            // Must be reset to 0, because CheckDragAndDropCorrectAnswer uses this count to read
            // the next snippet from Model.Snippets.
            MainController.DragAndDropViewHolder.CombinedWordsCount = 0;

            MainController.DragAndDropViewHolder.VerticalHintsHolder.Invalidate();
            RootView.Invalidate();

            await Task.Delay(verticalScrollDelay);
            MainController?.ScrollableView?.InitScroll();
        }

        private void SetUpActivationStyle()
        {
            Log.Debug(Tag, "## Setting up ACTIVATION style..");
            SetUpBottomAndTopButtons();
            // The touch handler is removed before it is added, so the sentence keeps one
            // subscription across exercises.
            MainController.ActivationViewHolder.ActivationText.Touch -= ActivationTextOnTouch;
            MainController.ActivationViewHolder.ActivationText.Touch += ActivationTextOnTouch;
        }

        /// <summary>
        /// Gap exercise layout. The flashcard give-up and flag icons are hidden because gap
        /// exercises put their give-up action inside the edit text (see InitGapGiveUpIfNeed). The
        /// keyboard is shown, the scroll goes back to the top, and the field is focused with an
        /// empty hint.
        /// </summary>
        private void SetUpPracticeStyle()
        {
            Log.Debug(Tag, "## Setting up PRACTICE style..");
            MainController.FlashcardViewHolder.GiveupHintIcon.Visibility = ViewStates.Gone;
            MainController.FlashcardViewHolder.FlagIcon.Visibility = ViewStates.Gone;

            mScreenTitle.Text = Model.SubjectName;

            ChangeRetypeButtonVisibility(false);
            SetContinueButtonDisabled(false);

            MainController.Keyboard?.showCustomKeyboard(MainController.EditText);

            MainController.ScrollableView.SmoothScrollTo(0, 0);
            // The fade view shows only while the scroll view's content is larger than the view and
            // can scroll.
            MainController.ScrollableView.SizeChanged += (bool scrollViewCanScroll) =>
            {
                if (MainController.FadeView != null)
                {
                    MainController.FadeView.Visibility = scrollViewCanScroll ? ViewStates.Visible : ViewStates.Gone;
                }
            };

            UpdateRemoveWordIcon();

            MainController.ActivationViewHolder.ActivationText.Visibility = ViewStates.Gone;
            MainController.EditText.Visibility = ViewStates.Visible;
            MainController.EditText.Hint = "";
            MainController.EditText.RequestFocus();


            InitTapWordMechanism(null);

            MainController.EditText.Touch -= ExerciseEditTextTouch;
            MainController.EditText.Touch += ExerciseEditTextTouch;
        }

        /// <summary>
        /// In the give-up state, the first tap on the field acts like Retype and clears the shown
        /// answer.
        /// </summary>
        private void ExerciseEditTextTouch(object sender, View.TouchEventArgs e)
        {
            if (IsInGiveupState())
            {
                MainController.RetypeBtn.PerformClick();
            }
            e.Handled = false;//should show keboard with first tap even if there is givup span
        }

        /// <summary>
        /// Flashcard layout. It is like the gap layout but keeps the give-up and flag icons and
        /// sets a hint text at 70% size. The scroll is set up and moved back to the top after
        /// verticalScrollDelay.
        /// </summary>
        private async Task SetUpFlashcardStyle()
        {
            Log.Debug(Tag, "## Setting up FLASHCARD style..");
            MainController.InitScroll();
            MainController.FlashcardViewHolder.GiveupHintIcon.Visibility = ViewStates.Visible;
            MainController.FlashcardViewHolder.FlagIcon.Visibility = ViewStates.Visible;

            mScreenTitle.Text = Model.SubjectName;

            ChangeRetypeButtonVisibility(false);
            SetContinueButtonDisabled(false);

            MainController.Keyboard?.showCustomKeyboard(MainController.EditText);

            UpdateRemoveWordIcon();

            MainController.ActivationViewHolder.ActivationText.Visibility = ViewStates.Gone;
            MainController.EditText.Visibility = ViewStates.Visible;

            var hint = new SpannableString(Localized.Practice.EnterTheWord);
            hint.SetSpan(new RelativeSizeSpan(0.7f), 0, hint.Length(), SpanTypes.ExclusiveExclusive);
            MainController.EditText.HintFormatted = hint; //need this code because of emoji on some devices
            MainController.EditText.RequestFocus();


            InitTapWordMechanism(null);

            MainController.EditText.Touch -= ExerciseEditTextTouch;
            MainController.EditText.Touch += ExerciseEditTextTouch;

            await Task.Delay(verticalScrollDelay);
            MainController?.ScrollableView?.InitScroll();
            MainController?.ScrollableView?.SmoothScrollTo(0, 0);
        }

        //flashcard_activation
        private void SetUpFlashcardActivationStyle()
        {
            Log.Debug(Tag, "## Setting up FLASHCARD ACTIVATION style..");

            // Presentation cards need only the title and the trash icon; the card itself comes
            // from OpenFlashcardActivation.
            mScreenTitle.Text = Model.SubjectName;

            UpdateRemoveWordIcon();
        }

        /// <summary>
        /// Shared by tap, choice, picture and drag exercises: Continue is shown but disabled until
        /// a correct answer enables it.
        /// </summary>
        private void SetUpBottomAndTopButtons()
        {
            ShowOrHideSkipButton();

            mScreenTitle.Text = Model.SubjectName;

            MainController.RetypeBtn.Text = Localized.Practice.Continue;
            ChangeRetypeButtonVisibility(true);
            SetContinueButtonDisabled(true);

            UpdateRemoveWordIcon();
        }

        private void UpdateRemoveWordIcon()
        {
            var removeIconResource = IsFlashCardActivation ? Resource.Drawable.trash : Resource.Drawable.info;
            mRemoveWordIcon.SetImageResource(removeIconResource);
        }

        /// <summary>
        /// Logs the event, removes the current sense from the practice, then finishes, shows a
        /// badge or starts the next exercise.
        /// </summary>
        public async Task RemoveWordFromPracticeSession()
        {
            FirebaseEventLogger.LogEvent(FirebaseEvent.RemoveWordFromSensePresentationExercise);
            await Model.RemoveFromPractice();
            await StartExerciseAsyncIfNeeded();
        }

        /// <summary>
        /// Normal sense cards always show the give-up icon; other cards show it only when the hints
        /// controller has a give-up hint. A visible icon may trigger its tooltip.
        /// </summary>
        private void UpdateGiveUpHintVisibility()
        {
            //Flashcard
            if (MainController.CurrentMode == UiExerciseType.SENSE_CARD_NORMAL)
            {
                MainController.FlashcardViewHolder.GiveupHintIcon.Visibility = ViewStates.Visible;
            }
            else
            {
                MainController.FlashcardViewHolder.GiveupHintIcon.Visibility =
                    HintsController.HasGiveUpHint ? ViewStates.Visible : ViewStates.Gone;
            }

            if (MainController.FlashcardViewHolder.GiveupHintIcon.Visibility == ViewStates.Visible)
            {
                OnboardingManager.NeedToShowTutorialPopup(
                    new AndroidOnboardingItem(BaseOnboardingItem.Practice.GiveUp, MainController.FlashcardViewHolder.GiveupHintIcon), 1f);
            }
        }

        /// <summary>
        /// Checks a tapped character offset in the activation sentence. A tap on the final
        /// character, the punctuation, submits only after the right word has been found. Any other
        /// tap is mapped to a word index; a correct word highlights every correct range in green
        /// and enables removal and Continue, and a wrong one shakes in red.
        /// </summary>
        private async Task TapWord(int index)
        {
            if (string.IsNullOrEmpty(Model.ActivationText)) return;

            ResetActivationTextFormat();

            //Tap on the "punkt"
            if (index >= Model.ActivationText.Length - 1)
            {
                if (!Model.IsActivatedCorrectAnswer) return;

                await SubmitActivationWithAnimation();
            }

            var wordIndex = Model.GetSelectedWordIndex(index);
            // A negative index means the offset is not on a word, and the tap is ignored.
            if (wordIndex >= 0)
            {
                Model.ActivationInputWordIndex = wordIndex;

                if (Model.IsActivatedCorrectAnswer)
                {
                    Model.CorrectAnswerIndexes.ForEach(x => AnimateCorrectRange(Model.GetRangeAtWordIndex(x)));
                    Model.CanRemoveWord = true;
                    ChangeRetypeButtonVisibility(true);
                }
                else
                {
                    AnimateWrongRange(Model.GetRangeAtWordIndex(wordIndex));
                }
            }
        }

        private void ResetActivationTextFormat()
        {
            // A plain SpannableString drops the highlight spans left by earlier taps.
            var actText = new SpannableString(Model.ActivationText);
            MainController.ActivationViewHolder.ActivationText.TextFormatted = actText;
        }

        /// <summary>
        /// Enables or disables Continue and fades it: disabled gives alpha 77, so the view shows at
        /// 77 / 255, about 0.30 opacity; enabled gives 255, full opacity.
        /// </summary>
        private void SetContinueButtonDisabled(bool disabled)
        {
            MainController.RetypeBtn.Enabled = !disabled;
            var alpha = (byte)(disabled ? 77 : 255);
            Android.Graphics.Color textColor = this.Resources.GetColor(Resource.Color.settingsHeaderTextColor);
            textColor.A = alpha;
            MainController.RetypeBtn.Alpha = alpha / 255f;
        }

        /// <summary>
        /// Loads the vertical shake once, then highlights the range in green, refreshes the
        /// buttons, enables Continue and plays audio when automatic audio is on.
        /// </summary>
        private void AnimateCorrectRange(Mobile.Tools.Range range)
        {
            if (string.IsNullOrEmpty(Model.ActivationText)) return;

            if (mAnimationShakeVertical == null)
            {
                mAnimationShakeVertical = AnimationUtils.LoadAnimation(this, Resource.Animation.shake_vertical);
                mAnimationShakeVertical.FillAfter = false;
            }

            TextViewUtil.HighlightTextRangeWithAnimation(Model.ActivationText, MainController.ActivationViewHolder.ActivationText, range,
                Exercise.HighlightingColor.Green, mAnimationShakeVertical, true);
            ShowOrHideSkipButton();
            SetContinueButtonDisabled(false);
            PlayAutomaticAudioIfNeeded();
        }

        /// <summary>
        /// Loads the shake once, highlights the range in red, disables Continue and vibrates.
        /// </summary>
        private void AnimateWrongRange(Mobile.Tools.Range range)
        {
            if (string.IsNullOrEmpty(Model.ActivationText)) return;

            if (mAnimationShake == null)
            {
                mAnimationShake = AnimationUtils.LoadAnimation(this, Resource.Animation.shake);
                mAnimationShake.FillAfter = false;
            }

            TextViewUtil.HighlightTextRangeWithAnimation(Model.ActivationText, MainController.ActivationViewHolder.ActivationText, range,
                Exercise.HighlightingColor.Red, mAnimationShake, true);
            SetContinueButtonDisabled(true);
            Vibrate();
        }

        private void Vibrate()
        {
            // Vibrates only when the user setting allows it, for vibrationDuration milliseconds.
            if (SettingsViewModel.AllowVibration)
            {
                var vibrator = GetSystemService(Context.VibratorService) as Vibrator;
                vibrator?.Vibrate(vibrationDuration);
            }
        }

        /// <summary>
        /// Both slide animations are loaded once and then reused by the activation text, the
        /// feedback view and the four-option panel.
        /// </summary>
        private Android.Views.Animations.Animation SlideInBottomAnim()
        {
            if (mSlideInAnim != null) return mSlideInAnim;

            mSlideInAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.abc_slide_in_bottom);
            mSlideInAnim.FillAfter = false;
            return mSlideInAnim;
        }

        private Android.Views.Animations.Animation SlideOutBottomAnim()
        {
            if (mSlideOutAnim != null) return mSlideOutAnim;

            mSlideOutAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.abc_slide_out_bottom);
            mSlideOutAnim.FillAfter = false;
            return mSlideOutAnim;
        }

        /// <summary>
        /// Ignored while Model.CanRemoveWord is true. A correct cell turns green and every other
        /// cell shows its info button. A wrong cell turns red, shakes and vibrates.
        /// </summary>
        private async void OptionsGridViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e) //multiple choice
        {
            if (Model.CanRemoveWord) return;

            var currentCell = e.View as MultipleChoiceCell;

            if (Model.VerifyMultipleChoiceCorrectAnswer(e.Position))
            {
                currentCell.SetMultipleChoiceCorrectColor();
                var gridView = sender as GridView;
                for (var index = 0; index < gridView.ChildCount; index++)
                {
                    if (gridView.GetChildAt(index) != currentCell)
                    {
                        var cell = gridView.GetChildAt(index) as MultipleChoiceCell;
                        cell.SetInfoButtonVisibility(true);
                    }
                }

                SetUpOnCorrectAnswer();
            }
            else
            {
                currentCell.SetMultipleChoiceWrongColor();

                // mAnimationShake is shared with AnimateWrongRange, so the shake loaded first in
                // this activity is the one used here.
                if (mAnimationShake == null)
                {
                    mAnimationShake = AnimationUtils.LoadAnimation(this, Resource.Animation.button_shake);
                    mAnimationShake.FillAfter = false;
                }

                currentCell.StartAnimation(mAnimationShake);

                Vibrate();
            }
        }

        /// <summary>
        /// Same flow as the multiple choice grid, with image cells and the model's image check.
        /// </summary>
        private async void ImageDistractorsGridViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Model.CanRemoveWord) return;

            var currentCell = e.View as ImageDistractorsCell;
            if (Model.VerifyImageDistractorsCorrectAnswer(e.Position))
            {
                currentCell.SetImageDistractorCorrectColor();
                var gridView = sender as GridView;
                for (var index = 0; index < gridView.ChildCount; index++)
                {
                    if (gridView.GetChildAt(index) != currentCell)
                    {
                        var cell = gridView.GetChildAt(index) as ImageDistractorsCell;
                        cell.SetInfoButtonVisibility(true);
                    }
                }

                SetUpOnCorrectAnswer();
            }
            else
            {
                currentCell.SetImageDistractorWrongColor();

                if (mAnimationShake == null)
                {
                    mAnimationShake = AnimationUtils.LoadAnimation(this, Resource.Animation.button_shake);
                    mAnimationShake.FillAfter = false;
                }

                currentCell.StartAnimation(mAnimationShake);

                Vibrate();
            }
        }

        /// <summary>
        /// Looks up the tapped wrong option in the dictionary. The first pattern found opens its
        /// senses; when there are none, a dictionary search list for the text opens. The count
        /// guard lets only the first callback of this search act.
        /// </summary>
        public async Task OpenWrongOptionSense(string text)
        {
            count = 0;

            await GetPatternsWithWord(text, async (patterns) =>
           {
               if (count > 0) return;
               count++;

               var patternsList = patterns.ToList();
               if (patternsList.Count >= 1)
               {
                   await ShowSenses(patternsList.First());
               }
               else
               {
                   ShowDictionary(text);
               }
           });
        }

        private async Task GetPatternsWithWord(string word, Action<List<UiPattern>> patternsAction)
        {
            // The API object is created on a background task the first time and kept in
            // dictionaryApi for later searches.
            if (dictionaryApi == null)
            {
                var createDictionaryApi = await Task.Factory.StartNew<DictionaryApi>(() =>
                {
                    var api = new DictionaryApi();
                    return api;
                });
                dictionaryApi = createDictionaryApi;
            }

            await GetDefaultEnglishPatters(dictionaryApi, word, patternsAction);
        }

        public async Task GetDefaultEnglishPatters(DictionaryApi api, string word, Action<List<UiPattern>> patternsCompletion)
        {
            await api.Search(word, (patterns) =>
            {
                patternsCompletion?.Invoke(patterns);
            });
        }

        private void ShowDictionary(string query)
        {
            var dictionaryUnitResult = new Bundle();
            // The query goes to the word list fragment under the "DictWordsListFrg.SearchArgTag"
            // key.
            dictionaryUnitResult.PutString("DictWordsListFrg.SearchArgTag", query);
            var dictionaryUnitFragment = DictWordsListFrg.GetInstance(dictionaryUnitResult);
            FadeInFragment(dictionaryUnitFragment );
        }

        /// <summary>
        /// Opens a single sense page when the word has exactly one sense and a dictionary page is
        /// available for it, and a senses list otherwise. The pattern must have at least one sense,
        /// because uiSenses[0] is read.
        /// </summary>
        private async Task ShowSenses(UiPattern pattern)
        {
            var senseVM = new SenseViewModel(pattern.uiSenses[0]);
            var wordVM = new WordViewModel(pattern, IndexPath.Zero);

            var sensesVM = SensesViewModelFactory.GetSensesVieModel(wordVM.Model);
            await sensesVM.FetchAsync();

            Android.Support.V4.App.Fragment frg;
            if (sensesVM.Models.Count == 1 && senseVM.IsDictionarySenseAvailable)
            {
                frg = SenseFragment.getInstance(senseVM, true);
            }
            else
            {
                frg = new SensesListFragment();
                (frg as SensesListFragment).SetModel(wordVM);
            }

            FadeInFragment(frg);
        }

        /// <summary>
        /// Called by the snippets view when a snippet is added without a drop. It returns whether
        /// the model accepted the snippet: a rejected snippet vibrates, and an accepted one extends
        /// the result text.
        /// </summary>
        private bool TryAddingSnippet(Snippet item)
        {
            var added = Model.TryAddSnippet(item);

            if (!added)
            {
                Vibrate();
                return added;
            }

            CheckDragAndDropCorrectAnswer();

            return added;
        }

        /// <summary>
        /// Events from any view other than the combined container only make the snippet visible
        /// again when a drag is dropped or ends. The container itself reacts to a drop: it offers
        /// the selected snippet to the model, marks a rejected one as wrong with a vibration, and
        /// hides an accepted one before extending the result.
        /// </summary>
        private async void ViewOnDrag(object sender, View.DragEventArgs e)
        {
            if (sender != MainController.DragAndDropViewHolder.CombinedContainerView)
            {
                if (e.Event.Action == DragAction.Drop || e.Event.Action == DragAction.Ended)
                {
                    MainController.DragAndDropViewHolder.SnippetsView.SetItemVisible(true);
                }

                return;
            }

            if (e.Event.Action != DragAction.Drop)
                return;

            if (MainController.DragAndDropViewHolder.SnippetsView.SelectedView == null)
                return;

            var added = Model.TryAddSnippet(MainController.DragAndDropViewHolder.SnippetsView.SelectedView.Item);

            if (!added)
            {
                MainController.DragAndDropViewHolder.SnippetsView.SetItemVisible(true);
                MainController.DragAndDropViewHolder.SnippetsView.SetWrongAnswer(MainController.DragAndDropViewHolder.SnippetsView.SelectedView);
                Vibrate();
                return;
            }

            MainController.DragAndDropViewHolder.SnippetsView.SetItemDisabled();
            MainController.DragAndDropViewHolder.SnippetsView.SetItemVisible(false);

            await CheckDragAndDropCorrectAnswer();
        }

        /// <summary>
        /// Appends the snippet whose position equals the new count, taken from Model.Snippets, the
        /// answer order, and then checks whether the whole answer is complete.
        /// </summary>
        private async Task CheckDragAndDropCorrectAnswer()
        {
            MainController.DragAndDropViewHolder.CombinedWordsCount++;

            var snippet = Model.Snippets[MainController.DragAndDropViewHolder.CombinedWordsCount - 1];

            // FULL_WORD and END snippets add a trailing space and other types do not. A FULL_WORD
            // "run" appends "run ", while "walk" of another type followed by an END "ing" gives
            // "walking ".
            MainController.DragAndDropViewHolder.ResultTextView.Text +=
                snippet.text +
                ((snippet.type == SnippetType.FULL_WORD) || (snippet.type == SnippetType.END) ?
                    " " : string.Empty);

            MainController.DragAndDropViewHolder.ResultTextView.Invalidate();
            MainController.DragAndDropViewHolder.CombinedContainerView.Invalidate();

            if (!Model.IsDragAndDropCorrectAnswer) return;

            SetUpOnCorrectAnswer();
        }

        /// <summary>
        /// Common finish for a correct answer in tap, choice, picture and drag exercises: audio,
        /// Continue shown and enabled, and the remove or info icon shown.
        /// </summary>
        private void SetUpOnCorrectAnswer()
        {
            PlayCorrectAnswer();

            ChangeRetypeButtonVisibility(true);
            ChangeRemoveWordButtonVisibility(true);

            UpdateRemoveWordIcon();
            ShowOrHideSkipButton();
            SetContinueButtonDisabled(false);
        }

        /// <summary>
        /// Plays the audio hint for the current exercise when automatic audio is on. The model
        /// hands back an audio file, which is played through a new playback button built on the UI
        /// thread, and any failure is shown in a dialog.
        /// </summary>
        private async Task PlayCorrectAnswer()
        {
            Log.Error("PlayAudio", "Playing audio if allowed");
            if (SettingsViewModel.AllowAutomaticAudio == false) return;

            var model = Model.HintsViewModel.GetViewModelByType(typeof(AudioHintViewModel)) as AudioHintViewModel;
            if (model == null) return;

            try
            {
                await model.PlayAudio((audioFile) =>
                {
                    RunOnUiThread(() =>
                    {
                        var audioButton = new AudioPlaybackBtn(this);
                        audioButton.SetStopColorFilter(Mobile.Tools.Colors.White.ToAndroidColor());
                        audioButton.SetSoundHelper(GetSoundHelper());
                        audioButton.setSoundUri(Android.Net.Uri.FromFile(new Java.IO.File(audioFile.Path)));
                        audioButton.playSound();
                    });
                }, new TextToSpeeh(this));
            }
            catch (Exception ex)
            {
                RunOnUiThread(() =>
                {
                    Utils.Utils.ShowExceptionHandledDlg(ex, this);
                });
            }
        }

        private void UpdateActivationTextFromModel()
        {
            MainController.ActivationViewHolder.ActivationText.Text = Model.ActivationText;
            MainController.ActivationViewHolder.ActivationText.Visibility = ViewStates.Visible;
            // The sentence slides in from the bottom each time it is filled.
            MainController.ActivationViewHolder.ActivationText.StartAnimation(SlideInBottomAnim());
        }

        /// <summary>
        /// Hides the activation sentence and gives the edit text the model. Single-word easy or
        /// normal sense cards skip the highlights, and presentation cards return before the edit
        /// text is touched.
        /// </summary>
        private void UpdateExerciseTextFromModel()
        {
            MainController.ActivationViewHolder.ActivationText.Visibility = ViewStates.Gone;
            if (Model.IsSensePresentation) return;
            MainController.EditText.SetModel(Model);

            if (!((Model.IsSenseEasy || Model.IsSenseNormal) && Model.IsSingleWordExercise))
            {
                MainController.EditText.HighlightText(Model.Highlights);
            }
        }

        /// <summary>
        /// Easy cards start with the answer already shown: give-up runs at once, the keyboard hides
        /// and Retype appears.
        /// </summary>
        private void ActivateGiveUpIfNeed()
        {
            if (IsFlashCardEasy)
            {
                DoGiveUp();
                MainController.Keyboard.hideCustomKeyboard();
                ChangeRetypeButtonVisibility(true);
            }
        }

        private void InitGapGiveUpIfNeed()
        {
            // Only gap exercises with a give-up hint get the tappable give-up span, which hides
            // again as soon as text is typed.
            if (IsGapEx && Model.HintsViewModel.GetGiveUpHintViewModel() != null)
            {
                MainController.EditText.OnGiveupClick = GiveUpIconClick;
                MainController.EditText.ShowGiveupSpan(true);
                MainController.EditText.TextChanged -= HandleGiveUpIconVisibility;
                MainController.EditText.TextChanged += HandleGiveUpIconVisibility;
            }
        }

        /// <summary>
        /// Returns when the answer is already shown; otherwise it charges the give-up hint, logs it
        /// and shows the answer.
        /// </summary>
        private void GiveUpIconClick()
        {
            if (IsInGiveupState()) return;

            HintsController.UseGiveUpHint();
            FirebaseEventLogger.LogEvent(FirebaseEvent.ExerciseGiveUpTapped);
            DoGiveUp();
        }

        /// <summary>
        /// Continue is disabled before the guard check, so repeated taps leave it disabled while a
        /// single submit runs.
        /// </summary>
        private async Task SubmitActivationWithAnimation()
        {
            SetContinueButtonDisabled(true);

            if (!isSubmitInProgress)
            {
                isSubmitInProgress = true;
                MainController.ActivationViewHolder.ActivationText.StartAnimation(SlideOutBottomAnim());
                MainController.ActivationViewHolder.ActivationText.Visibility = ViewStates.Invisible;
                await SubmitExerciseActivationAsync();
            }
        }

        /// <summary>
        /// Activates the current exercise in the model, then moves on; on failure the session is
        /// cancelled through HandleException.
        /// </summary>
        public async Task SubmitExerciseActivationAsync()
        {
            try
            {
                SetLoading(true);
                await Model.Activate();
                isSubmitInProgress = false;
                await StartExerciseAsyncIfNeeded();
            }
            catch (Exception exception)
            {
                HandleException(exception);
                isSubmitInProgress = false;
            }
        }

        /// <summary>
        /// The single place that moves past an exercise. Hints are deactivated first. A finished
        /// session goes to the summary, and a recent badge is shown first with this method called
        /// again when it closes, so several badges appear one after another before the next
        /// exercise.
        /// </summary>
        private async Task StartExerciseAsyncIfNeeded()
        {
            HintsController.DeactivateAllHints();

            if (Model.IsFinished)
            {
                await FinishPracticeSessionAsync();
                return;
            }

            if (Model.HasRecentBadge)
            {
                PresentBadgeController(Model.RecentBadge, async () =>
                {
                    await StartExerciseAsyncIfNeeded();
                });
            } else
            {
                await StartExerciseAsync();
            }
        }

        private void PresentBadgeControllerIfNeeded(Action completion)
        {
            if (Model.HasRecentBadge)
            {
                PresentBadgeController(Model.RecentBadge, completion);
            }
        }

        /// <summary>
        /// Shows the progress dialog when loading turns on and there is a fragment manager, and
        /// dismisses it when loading turns off; repeated calls with the same state do nothing.
        /// </summary>
        private void SetLoading(bool enabled)
        {
            if (loadingStatus == enabled) return;
            loadingStatus = enabled;

            if (enabled && SupportFragmentManager != null)
            {
                mProgressDialogFrg?.Show(SupportFragmentManager, "loading");
            }
            else if (!enabled)
            {
                mProgressDialogFrg?.Dismiss();
            }
        }

        /// <summary>
        /// Closes the session in the model, then shows any badges and the summary, marked as not
        /// cancelled.
        /// </summary>
        private async Task FinishPracticeSessionAsync()
        {
            try
            {
                SetLoading(true);
                await Model.FinishSession();

                SetLoading(false);
                PresentFinishControllers(false);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// Shows recent badges one at a time, calling itself again after each dismissal, and only
        /// then the summary; the cancel flag is passed through to the summary.
        /// </summary>
        private void PresentFinishControllers(bool cancel)
        {
            if (Model.HasRecentBadge)
            {
                PresentBadgeController(Model.RecentBadge, () =>
                {
                    PresentFinishControllers(cancel);
                });
                return;
            }

            PresentSummaryController(cancel);
        }
        private void PresentSummaryController(bool cancel)
        {
            MainController?.EditText?.ClearFocus();
            OnboardingManager.PageDidPresentATooltip = false;
            // The summary is built from the session, unit and book of the model, and also carries
            // the navigate-home choice and whether the user cancelled.
            var summaryFragment = new SummaryFragment(new SummaryViewModel(Model.PracticeSession, Model.PracticingUnit, Model.PracticingBookViewModel)
            {
                ShouldNavigateHome = this.Model.ShouldNavigateHome,
                PracticeSessionWasCancelled = cancel
            });

            PresentFragment(summaryFragment);
        }

        /// <summary>
        /// Finds the badge image by the badge's default image name and its level. Level 1 picks
        /// column 0 of that image's row, level 2 column 1, and so on; the level is read from
        /// Model.RecentBadge. The callback runs when the dialog is dismissed.
        /// </summary>
        private void PresentBadgeController(Badge badge, Action dismissed)
        {
            var badgeViewModel = new BadgeViewModel(badge);
            var androidImageResourceIndex = BagesFrg.GetAndroidImageResourceIndex(badgeViewModel.Model.defaultImageName);
            var badgeLevelIndex = Model.RecentBadge.level - 1;
            var badgeType = BagesFrg.AllBadges[androidImageResourceIndex][badgeLevelIndex];
            var badgeInfoDialog = new BadgeInfoDialog(badgeViewModel, badgeType);
            badgeInfoDialog.OnDismiss += (sender, args) => { dismissed?.Invoke(); };
            badgeInfoDialog.Show(SupportFragmentManager, null);
        }

        private void PresentErrorDialog(string message)
        {
            // Non-cancelable, so the dialog closes only through OK.
            Utils.Utils.AdjustDialogStyleAndShow(new AlertDialog.Builder(this).SetTitle(FontsUtil.getFontStyledString(CommonResources.Title.Oops, FontsUtil.BaufraDemibold))
                .SetMessage(message).SetPositiveButton(CommonResources.ButtonText.Ok, delegate { })
                .SetCancelable(false).Create(), this);
        }

        /// <summary>
        /// Submits the typed or spoken answer. An answer the model cannot submit gets an error
        /// dialog. Otherwise the result either opens the feedback panel, when the exercise can
        /// proceed, or selects the input and shows the intelligent hint, so the user can correct
        /// it.
        /// </summary>
        private async Task SubmitExerciseAnswerAsync(ExerciseSession.AnswerSourceName answerSource)
        {
            shouldPayAudioHint = false;

            if (!Model.CanSubmit)
            {
                PresentErrorDialog(Localized.Practice.EnteredWordNeeded);
                return;
            }

            try
            {
                // Marks the submit so the next key press clears the old input (see
                // ResetInputTextOnSubmit).
                Model.SubmitAnswerJustPressed = true;
                SetLoading(true);
                await Model.Submit(answerSource);
                SetLoading(false);
                ReloadData();

                if (Model.CanProceed(Model.LatestFeedbackResult))
                {
                    DeselectInputText();
                    PresentIntelligentFeedback(Model.LatestFeedbackResult);
                }
                else
                {
                    SelectInputText();
                    PresentIntelligentHint(Model.LatestFeedbackResult);
                    Model.CorrectAnswerWasShown = false;
                }
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        private void DeselectInputText()
        {
            MainController.EditText.SetAnswer(Model.InputText);
        }

        private void SelectInputText()
        {
            // Selects the answer's range inside the gap sentence, with the location and length
            // taken from the model.
            MainController.EditText.SelectInput(Model.InputTextRangeInGap.Location, Model.InputTextRangeInGap.Length, false);
        }

        /// <summary>
        /// The first character typed after a submit clears the previous input, then the marker is
        /// reset.
        /// </summary>
        private void ResetInputTextOnSubmit()
        {
            if (Model.SubmitAnswerJustPressed)
            {
                ClearInputText();
                Model.SubmitAnswerJustPressed = false;
            }
        }

        /// <summary>
        /// The first character typed after a give-up clears the shown answer.
        /// </summary>
        private void ResetGiveUpAnswer()
        {
            if (Model.CorrectAnswerWasShown)
            {
                Model.CorrectAnswerWasShown = false;
                ClearInputText();
            }
        }

        private void ClearInputText()
        {
            Model.InputText = string.Empty;
            MainController.EditText.SetAnswer(string.Empty);
            MainController.EditText.SetModel(Model);
        }

        /// <summary>
        /// Set as the keyboard's character callback by HintInteractionAdapter; it runs both resets
        /// before each typed character.
        /// </summary>
        private void CharacterPressed(object sender, EventArgs e)
        {
            ResetGiveUpAnswer();
            ResetInputTextOnSubmit();
        }

        private void ApplyCorrectAnswerForDebugIfAllowed()
        {
        }

        private void UpdateScreenHeaderUi()
        {
            // Progress counts come from the model; tap-the-word and presentation cards pass true
            // as the second argument of SetProgressText.
            mProgressWidget.SetCardProgress(Model.ExercisesCount, Model.CurrentExerciseIndex);
            mProgressWidget.SetProgressText(Model.ProgressDescription, Model.IsTapTheWord || IsFlashCardActivation);
            MainController.UnitName.Text = Model.UnitName;
            Title = Model.SubjectName;
            MainController.Stars?.setStars(Model.StarsUsedCount, Model.StarsFilledCount, Model.StarsTotalCount);
        }

        /// <summary>
        /// Shows the intelligent hint from a failed answer and keeps a FeedbackViewModel for
        /// reporting; with null feedback nothing changes.
        /// </summary>
        private void PresentIntelligentHint(FeedbackApiResult feedbacks)
        {
            if (feedbacks == null) return;

            var hint = new IntelligentHintViewModel(feedbacks.intelligentHint);
            MainController.ShowIntelligentHint(hint, PresentReportFeedbackFragment);
            FeedbackViewModel = new FeedbackViewModel(Model.CurrentExerciseSession, Model.PracticeSession, feedbacks, this.Model.StarsUsedCount);
        }

        /// <summary>
        /// Shows the intelligent hint again only when an answer has produced feedback.
        /// </summary>
        private void ShowIntelligentHint()
        {
            if (Model.LatestFeedbackResult == null) return;

            Model.CorrectAnswerWasShown = false;
            MainController.SetIntelligentHintVisible(true);
        }

        private void HideIntelligentHint()
        {
            MainController.SetIntelligentHintVisible(false);
        }

        /// <summary>
        /// Opens the feedback panel for an answer that can proceed. It hides the hint, keyboard and
        /// cursor, fills the view and sets its proceed callback. The layout work is posted so it
        /// runs after the current pass.
        /// </summary>
        private void PresentIntelligentFeedback(FeedbackApiResult feedbacks)
        {
            HideIntelligentHint();
            MainController.Keyboard.hideCustomKeyboard();
            MainController.EditText.SetCursorVisible(false);

            FeedbackViewModel = new FeedbackViewModel(Model.CurrentExerciseSession, Model.PracticeSession, feedbacks, this.Model.StarsUsedCount);

            if (FeedbackViewModel.IsCorrectAnswer)
            {
                PlayAutomaticAudioIfNeeded();
            }

            FeedbackViewModel.CanRemoveWord = Model.CanRemoveWord;
            FeedbackViewModel.CurrentExerciseSense = Model.GetCurrentExerciseSense;

            IntelligentFeedbackView.Visibility = ViewStates.Visible;

            IntelligentFeedbackView.ReloadData(FeedbackViewModel);
            IntelligentFeedbackView.ProceedExercise = FeedbackProceed;

            var slideInFromBottomAnimation =
                AnimationUtils.LoadAnimation(Activity, Resource.Animation.abc_slide_in_bottom);

            new Handler().PostDelayed(() =>
            {
                var hintPanel = FindViewById(Resource.Id.hint_panel);

                if (hintPanel != null)
                {
                    hintPanel.Visibility = ViewStates.Gone;
                }

                ViewGroup.LayoutParams layoutParams;
                layoutParams = mFeedbackDummyContainer.LayoutParameters;
                // The dummy container takes the feedback layout's height minus the hint panel's;
                // for example 900 - 200 = 700 px, or the full 900 when there is no hint panel.
                layoutParams.Height = mIntelligentFeedbackLayout.Height - (hintPanel?.Height ?? 0);
                mFeedbackDummyContainer.LayoutParameters = layoutParams;

                IntelligentFeedbackView.StartAnimation(slideInFromBottomAnimation);
            }, 1);
        }

        /// <summary>
        /// Continue on the feedback panel: the panel hides, then the session moves on.
        /// </summary>
        private void FeedbackProceed(object sender, EventArgs args)
        {
            HideFeedbackContainer();
            StartExerciseAsyncIfNeeded();
        }

        /// <summary>
        /// The session's error path. It logs the error, leaves a breadcrumb, cancels the session
        /// and builds a dialog whose button finishes the activity. The dialog is shown only while
        /// the activity is visible and neither finishing nor destroyed.
        /// </summary>
        private async void HandleException(Exception exception)
        {
            try
            {
                Log.Error(Tag, "##" + exception);
                BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(
                    BreadcrumbsCollector.BreadcrumbAction.Error, exception.Message + "\nStack\n" + exception.StackTrace);

                if (Model != null)
                {
                    SetLoading(true);
                    await Model.CancelSession();
                    SetLoading(false);
                }

                AlertDialog dialog = Utils.Utils.HandleManagedErrorAndCreateDialog(this, exception, (send, args) =>
                 {
                     if (!Utils.Utils.IsActivityDestroyed(this))
                     {
                         Finish();
                     }
                 }, CommonResources.ButtonText.Ok);

                if (IsFinishing) return;
                if (ActivityLifecycleCallbacks.IsVisible() && !IsFinishing && !IsDestroyed)
                {
                    Utils.Utils.AdjustDialogStyleAndShow(dialog, this);
                }
            }
            catch (System.Exception error)
            {
                SetLoading(false);
                AlertDialog dialog = Utils.Utils.HandleManagedErrorAndCreateDialog(this, error, (send, args) =>
                {
                    if (!Utils.Utils.IsActivityDestroyed(this))
                    {
                        Finish();
                    }
                }, CommonResources.ButtonText.Ok);

                if (IsFinishing) return;
                if (ActivityLifecycleCallbacks.IsVisible() && !IsFinishing && !IsDestroyed)
                {
                    Utils.Utils.AdjustDialogStyleAndShow(dialog, this);
                }
            }
        }

        private async Task ProceedNext()
        {
            // Hides the button row, then moves on.
            ChangeRetypeButtonVisibility(false);
            await StartExerciseAsyncIfNeeded();
        }

        private void ChangeRetypeButtonVisibility(bool visible)
        {
            // Only the row around the button changes visibility; when the controller, button or
            // parent is missing, nothing happens.
            if (MainController != null && MainController.RetypeBtn != null && MainController.RetypeBtn.Parent != null)
            {
                ((View)MainController.RetypeBtn.Parent).Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// True when the button row is visible and the button shows the Retype label, which is how
        /// this class recognises that a given-up answer is on screen.
        /// </summary>
        private bool IsInGiveupState()
        {
            return ((View)MainController.RetypeBtn.Parent).Visibility == ViewStates.Visible
                && MainController.RetypeBtn.Text == Localized.Practice.RetypeAnswer;
        }

        /// <summary>
        /// Drops references to views and dialogs after destroy and then asks the garbage collector
        /// to run.
        /// </summary>
        private void Nullify()
        {
            IntelligentFeedbackView = null;
            mProgressDialogFrg = null;
            mProgressWidget = null;
            mRootView = null;
            mFeedbackTransparentStub = null;
            System.GC.Collect();
        }

        private void UpdateHints()
        {
            // The transaction runs at once with ExecutePendingTransactions, so the hint fragment
            // is attached before the give-up visibility below is checked.
            HintsController.ReinitHintsFrg(fragment =>
            {
                SupportFragmentManager
                    .BeginTransaction()
                    .Replace(Resource.Id.hint_panel_container, fragment, null)
                    .Commit();

                SupportFragmentManager.ExecutePendingTransactions();
            });

            if (IsFlashCard)
            {
                UpdateGiveUpHintVisibility();
            }
        }

        /// <summary>
        /// Called with a hint panel fragment to give it the current hints model and a new adapter
        /// over the keyboard, edit text and model; any error is reported instead of thrown.
        /// </summary>
        public void RefreshHintPanelFrgObjects(Practice.Hints.HintPanelFragment frg)
        {
            try
            {
                frg.HintsViewModel = Model?.HintsViewModel;
                frg.InputProvider = new HintInteractionAdapter(MainController?.Keyboard, MainController?.EditText, Model, this);
            }
            catch (System.Exception e)
            {
                e.Report();
            }
        }

        public override void OnBackPressed()
        {
            // With no fragment on the back stack, back asks before ending the session; "Yes" sits
            // on the negative button and cancels, "No" just closes the dialog. Otherwise back pops
            // the top fragment.
            if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                var dialog = new CustomFontDialog(this);

                dialog.SetDialogTitle(Localized.Practice.FinishPractice);
                dialog.SetDialogMessage(CommonResources.Message.ConfirmFinishSession);

                dialog.SetNegativeButton(CommonResources.ButtonText.Yes, async (a, b)
                    => await CancelPracticeSessionAsync());

                dialog.SetPositiveButton(CommonResources.ButtonText.No, null);

                dialog.Show();
            }
            else
            {
                base.OnBackPressed();
            }
        }
        /// <summary>
        /// After removing the sense, every exercise type except tap-the-word goes back to the
        /// exercise first, then the session moves on.
        /// </summary>
        private async Task OnRemoveWordFromSenseDetailsScreen()
        {
            await Model.RemoveFromPractice();

            if (!Model.IsTapTheWord)
            {
                GoBackToExercise();
            }

            await ProceedNext();
        }

        /// <summary>
        /// Logs the close, cancels the session in the model and shows badges and the summary,
        /// marked as cancelled.
        /// </summary>
        private async Task CancelPracticeSessionAsync()
        {
            try
            {
                FirebaseEventLogger.LogEvent(FirebaseEvent.PracticeClosed);
                SetLoading(true);

                await Model.CancelSession();
                SetLoading(false);
                PresentFinishControllers(true);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        private async Task OnEnterClick()
        {
            // The model's input is read from the edit text before the keyboard submit.
            Model.InputText = MainController.EditText.GetAnswerToSubmit;
            await SubmitExerciseAnswerAsync(ExerciseSession.AnswerSourceName.KEYBOARD);
        }

        private void OnMicrophoneClick()
        {
            StartOrStopSpeechRecording();
            FirebaseEventLogger.LogEvent(FirebaseEvent.VoiceAnswer);
        }

        /// <summary>
        /// Toggles recording. Without a recognizer it asks for microphone permission and stops if
        /// permission is not yet granted (the permission callback calls this again). Once granted,
        /// it creates a recognizer, clears the answer and starts listening in the model's speech
        /// locale. With a recognizer it stops and hides the recording view.
        /// </summary>
        private void StartOrStopSpeechRecording()
        {
            if (speechRecognizer == null)
            {
                CheckMicrophonePermission();
                // The request made just above is asynchronous, so the first tap on API 23 or later
                // without permission returns here.
                if ((int)Build.VERSION.SdkInt >= 23 && CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted) return;
                InitSpeechRecognizer();
            }
            else
            {
                StopSpeechRecognizer();
                ShowRecordingView(false);
                return;
            }

            var inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            MainController.EditText.SetAnswer(string.Empty);
            var speechRecognizerIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
            speechRecognizerIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelWebSearch);
            speechRecognizerIntent.PutExtra(RecognizerIntent.ExtraCallingPackage, ApplicationContext.PackageName);
            speechRecognizerIntent.PutExtra(RecognizerIntent.ExtraLanguage, Model.SpeechRecognitionLocale);
            speechRecognizer.StartListening(speechRecognizerIntent);
            isRecording = true;
            ShowRecordingView(true);
        }

        private void CheckMicrophonePermission()
        {
            // Runtime permission checks apply only from API 23.
            if ((int)Build.VERSION.SdkInt < 23) return;
            if (CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
            {
                // When a rationale should be shown, a toast explains the request; the request is
                // the same in both branches.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.RecordAudio))
                {
                    Toast.MakeText(this, Localized.Practice.RecordingPermission, ToastLength.Long).Show();
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.RecordAudio }, microphonePermissionRequestCode);
                }
                else
                {
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.RecordAudio }, microphonePermissionRequestCode);
                }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == microphonePermissionRequestCode)
            {
                // Recording starts only when the first result for the microphone request is
                // granted; a denial does nothing.
                if (grantResults != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    StartOrStopSpeechRecording();
                }
            }
        }

        /// <summary>
        /// Clears the recording flag, which ends the dots loop, and drops the recognizer so the
        /// next tap starts a new one.
        /// </summary>
        private void StopSpeechRecognizer()
        {
            isRecording = false;
            speechRecognizer?.StopListening();
            speechRecognizer = null;
        }

        /// <summary>
        /// Reacts only to errors and final results; both stop and destroy the recognizer passed in,
        /// which the activity has already let go of by then.
        /// </summary>
        class RecognitionListener : Java.Lang.Object, IRecognitionListener
        {
            private readonly PracticeActivity activity;
            private readonly SpeechRecognizer recognizer;

            public RecognitionListener(PracticeActivity activity, SpeechRecognizer recognizer)
            {
                this.activity = activity;
                this.recognizer = recognizer;
            }

            #region Implementation of IRecognitionListener

            public void OnBeginningOfSpeech()
            {
            }

            public void OnBufferReceived(byte[] buffer)
            {
            }

            public void OnEndOfSpeech()
            {
            }

            /// <summary>
            /// Any recognition error ends recording without submitting and brings the keyboard
            /// back.
            /// </summary>
            public void OnError([GeneratedEnum] SpeechRecognizerError error)
            {
                activity.StopSpeechRecognizer();
                recognizer.Destroy();
                activity.ShowRecordingView(false);
            }

            public void OnEvent(int eventType, Bundle @params)
            {
            }

            public void OnPartialResults(Bundle partialResults)
            {
            }

            public void OnReadyForSpeech(Bundle @params)
            {
            }

            /// <summary>
            /// Takes the first candidate, lowercased, or an empty answer when there are no
            /// candidates. It puts that text into the edit text and model and submits it as a voice
            /// answer.
            /// </summary>
            public async void OnResults(Bundle results)
            {
                activity.StopSpeechRecognizer();
                recognizer.Destroy();
                activity.ShowRecordingView(false);
                var result = string.Empty;
                var stringArrayList = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
                if (stringArrayList != null && stringArrayList.Count > 0) result = stringArrayList[0]?.ToLower();
                activity.MainController.EditText.SetAnswer(result);
                activity.Model.InputText = activity.MainController.EditText.GetAnswerToSubmit;
                await activity.SubmitExerciseAnswerAsync(ExerciseSession.AnswerSourceName.VOICE_RECORDING);
            }

            public void OnRmsChanged(float rmsdB)
            {
            }

            #endregion
        }

        private void InitSpeechRecognizer()
        {
            // A new recognizer is made for each recording, with a listener tied to that instance.
            speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(this);
            RecognitionListener listener = new RecognitionListener(this, speechRecognizer);
            speechRecognizer.SetRecognitionListener(listener);
        }

        /// <summary>
        /// The recording view takes the custom keyboard's height so it fills the keyboard's place;
        /// a 600 px keyboard gives a 600 px view, and no keyboard gives 0. The keyboard is hidden
        /// while recording and shown again afterwards.
        /// </summary>
        private void ShowRecordingView(bool show)
        {
            var keyboardHeight = MainController?.Keyboard?.Height ?? 0;

            recordingView.Visibility = show ? ViewStates.Visible : ViewStates.Gone;

            ViewGroup.LayoutParams layoutParams = recordingView.LayoutParameters;
            layoutParams.Height = keyboardHeight;
            recordingView.LayoutParameters = layoutParams;

            if (show)
            {
                MainController.Keyboard?.hideCustomKeyboard();
            }
            else
            {
                MainController.Keyboard?.showCustomKeyboard(MainController.EditText);
            }

            // The dots animation is started unawaited.
            AnimateDots();
        }

        // Dots have to be animated as progress bar wouldn't always be visible
        private async Task AnimateDots()
        {
            while (isRecording == true)
            {
                await Task.Delay(300);

                if (dotsTextView.Text.Length >= 3)
                {
                    dotsTextView.Text = string.Empty;
                }
                else
                {
                    dotsTextView.Text += Localized.Practice.Dot;
                }
            }
        }

        private void OnSkipClick()
        {
            // Logs the skip, has the model skip the exercise, then moves on without waiting.
            FirebaseEventLogger.LogEvent(FirebaseEvent.ExerciseSkipped);

            Model.Skip();
            StartExerciseAsyncIfNeeded();
        }


        private void OnGiveUpClick()
        {
            GiveUpIconClick();
        }

        /// <summary>
        /// Hides feedback, has the model repeat the exercise and clears the typed answer.
        /// </summary>
        private void GoBackToExercise()
        {
            HideFeedbackContainer();
            Model.RepeatExercise();
            MainController.EditText.SetAnswer("");
        }

        /// <summary>
        /// Reverses PresentIntelligentFeedback: restores the keyboard layout, slides the feedback
        /// out, shows the hint panel again and collapses the dummy container to 0.
        /// </summary>
        private void HideFeedbackContainer()
        {
            MainController.Keyboard?.RestoreKeyboardLayout();

            IntelligentFeedbackView.StartAnimation(SlideOutBottomAnim());
            IntelligentFeedbackView.Visibility = ViewStates.Gone;

            var hintPanel = FindViewById(Resource.Id.hint_panel);

            if (hintPanel != null)
            {
                hintPanel.Visibility = ViewStates.Visible;
            }

            ViewGroup.LayoutParams layoutParams;
            layoutParams = mFeedbackDummyContainer.LayoutParameters;
            layoutParams.Height = 0;
            mFeedbackDummyContainer.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Shows the correct answer. It marks the word removable and the answer as shown, puts the
        /// give-up text into the model and edit text when there is an exercise session, selects it,
        /// and triggers the keyboard's skip-or-answer action with the answer key enabled.
        /// </summary>
        private void DoGiveUp()
        {
            Model.CanRemoveWord = true;
            Model.CorrectAnswerWasShown = true;

            if (Model.CurrentExerciseSession != null)
            {
                Model.InputText = Model.GetGiveUpText;
                MainController.EditText.SetAnswer(Model.GetGiveUpText);
            }

            SelectInputText();

            MainController.Keyboard?.SetAnswerKeyEnabled(true);
            MainController.Keyboard?.SkipOrAnswerClick();
        }

        /// <summary>
        /// After a submit it refreshes the stars, clears bold spans and highlights, and deactivates
        /// hints everywhere except on flashcards, where the hints stay in the list.
        /// </summary>
        private void ReloadData()
        {
            MainController.Stars.setStars(Model.StarsUsedCount, Model.StarsFilledCount, Model.StarsTotalCount);
            MainController.EditText.ClearBoldSpans();
            MainController.EditText.HighlightText(null);

            if (!IsFlashCard)
            {
                HintsController.DeactivateAllHints();
            }
        }

        /// <summary>
        /// Builds a FeedbackViewModel only when feedback is given; with null it does nothing.
        /// </summary>
        private void InitFeedback(FeedbackApiResult feedback)
        {
            if (feedback == null) return;

            FeedbackViewModel = new FeedbackViewModel(Model.CurrentExerciseSession, Model.PracticeSession, feedback, this.Model.StarsUsedCount);
        }

        private void PresentReportFeedbackFragment()
        {
            new FeedbackDialogFrg().Show(SupportFragmentManager, null);
        }

        /// <summary>
        /// Fires the audio hint through the hints controller when automatic audio is on and the
        /// exercise has an audio hint.
        /// </summary>
        private void PlayAutomaticAudioIfNeeded()
        {
            if (SettingsViewModel.AllowAutomaticAudio)
            {
                var hint = Model.HintsViewModel.GetViewModelByType(typeof(AudioHintViewModel));
                if (hint != null)
                {
                    HintsController.ForcedUseHint(hint);
                }
            }
        }

        public void ShowPicture(Task<Mobile.Tools.File> image)
        {
            new ImageHintDialog(image).Show(SupportFragmentManager, null);
        }

        /// <summary>
        /// Delay in milliseconds before the scroll view is set up after a layout change.
        /// </summary>
        int verticalScrollDelay = 500;

        private void SetFourOptionControlClickHandler(ShowFourOptionsDialogDelegate callback, MultipleChoiceHintViewModel model)
        {
            mOptionClickHandler = callback;
            mFourOptionModel = model;
        }

        /// <summary>
        /// Lets the hint panel act on the practice screen: typing into or limiting the keyboard,
        /// playing sounds, charging hint costs, showing the four-option panel and showing hint
        /// details. The constructor hooks CharacterPressed into the keyboard and decides
        /// SmallHeight once.
        /// </summary>
        private class HintInteractionAdapter : IUserInputProvider
        {
            private readonly PracticeEditText mEditText;
            private readonly CustomKeyboard mKeyboard;
            private readonly PracticeActivity mPracticeActivity;
            private readonly PracticeViewModel mPracticeModel;
            private readonly ImageView translationServiceImageView;
            private readonly ImageView translationFlagImageView;

            public HintInteractionAdapter(CustomKeyboard keyboard,
                                          PracticeEditText editText, PracticeViewModel practiceModel, PracticeActivity practiceActivity)
            {
                mKeyboard = keyboard;
                if (mKeyboard != null)
                {
                    mKeyboard.OnCharacterButtonPressed = practiceActivity.CharacterPressed;
                }
                mEditText = editText;
                mPracticeModel = practiceModel;
                mPracticeActivity = practiceActivity;

                // 500 dp in pixels; at a density of 2 that is 1000 px, so a content root below
                // 1000 px counts as a small height.
                var minimalViewHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 500, mPracticeActivity.Resources.DisplayMetrics);
                View root = mPracticeActivity.FindViewById(Android.Resource.Id.Content);
                translationServiceImageView = mPracticeActivity.FindViewById<ImageView>(Resource.Id.translation_service_image);
                translationFlagImageView = mPracticeActivity.FindViewById<ImageView>(Resource.Id.translation_service_flag);

                SmallHeight = root.Height < minimalViewHeight;
            }

            public void UpdateEditText(string textReplacement)
            {
                // When the custom keyboard is hidden, the button row is hidden first so the
                // keyboard can come back in its place; then the hint text replaces the answer.
                if (mKeyboard.isCustomKeyboardVisible() == false)
                {
                    mPracticeActivity.ChangeRetypeButtonVisibility(false);
                }
                mKeyboard.showCustomKeyboard(mEditText);
                mEditText.SetAnswer(textReplacement);
            }

            public void DisableKeyboardKeys(IEnumerable<char> allowedKeys)
            {
                if (mKeyboard.isCustomKeyboardVisible() == false)
                {
                    mPracticeActivity.ChangeRetypeButtonVisibility(false);
                }

                // Leaves only the allowed characters usable on the keyboard.
                mKeyboard.DisableAllKeysExceptAllowed(allowedKeys);
            }

            public void RestoreKeyboardLayout()
            {
                mKeyboard.RestoreKeyboardLayout();
            }

            public void PlaySound(AudioHintViewModel model)
            {
                mPracticeActivity.HintsController.PlaySound(model);
            }

            public void UseHintCost(IHintViewModel model)
            {
                // A null model is ignored, so no cost is charged.
                if (model != null)
                {
                    mPracticeModel.UseHint(model);
                }
            }

            public void ShowFourOptionsDialog(MultipleChoiceHintViewModel model, ShowFourOptionsDialogDelegate callback)
            {
                // Fills one control per option, upper-cased; the panel has four controls, so a
                // model with more than four options does not fit.
                for (int i = 0; i < model.OptionsCount; i++)
                {
                    mPracticeActivity.FourOptionControls[i].Text = model.GetOption(i).ToUpper();
                }

                // The handler and model are stored before the panel appears, so taps use this
                // model.
                mPracticeActivity.SetFourOptionControlClickHandler(callback, model);
                mPracticeActivity.FourOptionHintContainer.Visibility = ViewStates.Visible;
                mPracticeActivity.FourOptionHintContainer.StartAnimation(mPracticeActivity.SlideInBottomAnim());
            }

            public void HideFourOptionPanel()
            {
                mPracticeActivity.FourOptionHintContainer.StartAnimation(mPracticeActivity.SlideOutBottomAnim());
                mPracticeActivity.FourOptionHintContainer.Visibility = ViewStates.Gone;
            }

            public void HideKeyboardIfSmallHeight()
            {
                // On short screens, outside tap-the-word and presentation cards, the keyboard is
                // hidden and an Answer button takes its place.
                if (SmallHeight && !mPracticeActivity.Model.IsTapTheWord && !mPracticeActivity.IsFlashCardActivation)
                {
                    mKeyboard.hideCustomKeyboard();
                    mPracticeActivity.MainController.RetypeBtn.Text = Localized.Practice.Answer;
                    mPracticeActivity.ChangeRetypeButtonVisibility(true);
                }
            }

            public void ShowPicture(Task<Mobile.Tools.File> image, bool alreadyActivated = false)
            {
                // On flashcards the picture opens from the hint list instead (see AddHintToList),
                // so it is not shown here.
                if (mPracticeActivity.IsFlashCard == false)
                {
                    mPracticeActivity.ShowPicture(image);
                }
            }


            /// <summary>
            /// Reacts to a hint chosen in the panel. An external translation is fetched first while
            /// loading shows. Flashcards add the hint to their list and stop there. Definition-type
            /// hints toggle the intelligent hint and fill its title, text, translation table and
            /// service images. Other hints, except images, show only their name.
            /// </summary>
            public async void OnSpecificHintSelected(IHintViewModel hint)
            {
                if (hint is ExternalTranslationHintViewModel)
                {
                    mPracticeActivity.SetLoading(true);
                    await (hint as ExternalTranslationHintViewModel).GetTranslation(Utils.Utils.GetDeviceScreenResulotion(mPracticeActivity));
                    mPracticeActivity.SetLoading(false);
                }
                if (mPracticeActivity.IsFlashCard)//in current implementasion we could not have translations hint in activation mode
                {
                    mPracticeActivity.AddHintToList(hint);
                    return;
                }

                if (hint is IDefinitionHintViewModel)
                {
                    if (hint.IsActivated)
                    {
                        mPracticeActivity.HideIntelligentHint();
                    }
                    else
                    {
                        mPracticeActivity.ShowIntelligentHint();
                    }

                    IDefinitionHintViewModel definitionHintVM = hint as IDefinitionHintViewModel;
                    // Tap-the-word exercises use the activation title of the definition.
                    string title = mPracticeActivity.Model.IsTapTheWord ? definitionHintVM.ActivationTitle : definitionHintVM.Title;
                    string definitionText = definitionHintVM.Definition;
                    string serviceImPath = hint is ExternalTranslationHintViewModel ? (hint as ExternalTranslationHintViewModel).TranslationServiceImage : string.Empty;
                    string flagImPath = hint is ExternalTranslationHintViewModel ? (hint as ExternalTranslationHintViewModel).Flag : string.Empty;
                    TranslationsViewModel translationsViewModel = hint is TranslationHintViewModel ? await (hint as TranslationHintViewModel).GetTranslationsViewModel() : null;

                    SetExternalTranslationImages(serviceImPath, flagImPath);
                    UpdateHintAttributes(title, definitionText, translationsViewModel, hint is ExternalTranslationHintViewModel);
                }
                else if (!(hint is ImageHintViewModel))
                {
                    UpdateHintAttributes(hint.Name);
                }
            }

            public void ClearAllFlashcardHints()
            {
                mPracticeActivity.ClearFlashcardContent();
            }

            public bool SmallHeight { get; }

            public bool IsGiveup => mPracticeActivity.IsInGiveupState();

            private void UpdateHintAttributes(string title, string details = null, TranslationsViewModel translationsViewModel = null, bool externalTranslation = false)
            {
                // A translation table replaces the hint title with the table header, and the
                // details text is used only when there is no table.
                mPracticeActivity.MainController.SetHintTitle(translationsViewModel == null ? title : Localized.Dictionary.TranslationTableHeader);

                if (details != null && translationsViewModel == null)
                {
                    mPracticeActivity.MainController.SetHintDetails(details, externalTranslation);
                }

                if (translationsViewModel != null)
                {
                    mPracticeActivity.MainController.SetTranslations(translationsViewModel);
                }
            }

            private void SetExternalTranslationImages(string serviceImage, string flagImage)
            {
                // The service image shows only when a path is given. The flag drawable is looked
                // up for the path, or for an empty string when it is null, and shown only when the
                // path is not empty.
                translationServiceImageView.Visibility = string.IsNullOrEmpty(serviceImage) ? ViewStates.Gone : ViewStates.Visible;
                if (!string.IsNullOrEmpty(serviceImage))
                {
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(translationServiceImageView, serviceImage, false);
                }

                translationFlagImageView.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(flagImage ?? string.Empty, translationFlagImageView.Context));

                translationFlagImageView.Visibility = string.IsNullOrEmpty(flagImage) ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
