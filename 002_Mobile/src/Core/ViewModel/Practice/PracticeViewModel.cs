/*
 * Runs one vocabulary practice session for the screen: InitializeAsync creates the
 * PracticeSession, and each StartExerciseAsync pulls the next exercise session and resets hints,
 * stars, input, highlights and the shuffled options for multiple-choice, drag-and-drop and picture
 * exercises. Answers come in three ways: Submit for typed text, Activate for activation cards, and
 * the Try/Verify methods for one-tap exercises, whose flags GetAction then reads to choose the
 * main button's action. Sentence layout is worked out here, not by the view: offsets come from
 * summing word and separator lengths, with the gap word replaced by the padded input text, so
 * input, caret and highlight ranges all use one coordinate system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.ViewModel.Home;
using Mobile.Tools;
using Mobile.Practice;
using SolvoVia;
using SolvoVia.Common;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using SolvoVia.Nlp;
using static SolvoVia.Dictionaries.Oxford;
using MobileBackend.UserData.Gamification;
using Mobile.Core.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Core;
using MobileBackend;
using MobileBackend.DictionaryApi;
using static MobileBackend.DictionaryApi.UiPattern;
using static MobileBackend.MobileFeedbackApi;
using MobileBackend.UserData;

namespace Mobile.Core.ViewModel.Practice
{
    public class PracticeViewModel
    {
        /// <summary>
        /// Raised by UseHint after the exercise session and the hints view model have both recorded
        /// the hint.
        /// </summary>
        [Transient]
        public EventHandler<IHintViewModel> OnUseHint;

        /// <summary>
        /// Raised at the end of Submit, once stars, hints, highlights and CanRemoveWord already
        /// reflect the new result.
        /// </summary>
        [Transient]
        public EventHandler<FeedbackApiResult> OnSubmitAnswer;

        /// <summary>
        /// Raised on every assignment to CanRemoveWord, even when the value does not change.
        /// </summary>
        [Transient]
        public EventHandler OnCanRemoveWordChanged;

        public ExerciseSession CurrentExerciseSession { get; set; }

        /// <summary>
        /// With no exercise session this reports GAP_EXERCISE, so the Init* option builders, which
        /// compare against other types, do nothing.
        /// </summary>
        public UiExerciseType CurrentExerciseType => CurrentExerciseSession?.exerciseType ?? UiExerciseType.GAP_EXERCISE;

        public bool IsAndroid { get; set; }

        #region Hint Creation

        public Action NavigateHome { get; set; }

        public bool ShouldNavigateHome { get; set; }
        #endregion Hint Creation

        #region UiProperties

        #region Subject/Book
        /// <summary>
        /// These static strings are translated once, when the class's static fields are
        /// initialized, not on each use.
        /// </summary>
        public static readonly string ActivationInfoAlertTitle = Localization.Translate("Activate new words");

        public static readonly string ActivationInfoAlertDescription =
            Localization.Translate("Activate new words by tapping the word that matches the definition.");

        public static readonly string PracticeInfoAlertTitle = Localization.Translate("Start practising");

        public static readonly string PracticeInfoAlertDescription =
            Localization.Translate("You can now start practising activated words. Personalised feedback and hints will help you find the missing word.");

        public static readonly string CombineWordParts = Localization.Translate("Combine the word parts");

        public static readonly string ChooseCorrectWord = Localization.Translate("Choose the correct word");

        /// <summary>
        /// InitializeAsync uses the unit when it is set, the book view model otherwise, and a
        /// default session when neither is set.
        /// </summary>
        public Unit PracticingUnit { get; private set; }

        public BookViewModel PracticingBookViewModel { get; private set; }
        #endregion

        #region Additional Controls

        public PracticeActions MainActions = new PracticeActions();

        string emptyString = " ";

        /// <summary>
        /// Set by Submit and cleared by StartExerciseAsync. UsedSubmit and CanProccedToNextExercise
        /// read it.
        /// </summary>
        public FeedbackApiResult LatestFeedbackResult { get; private set; }

        /// <summary>
        /// Null when there is no exercise or the current exercise is not a sense card.
        /// </summary>
        SenseCardExercise CurrentFlashcardExercise => CurrentExerciseSession?.exercise as SenseCardExercise;

        Exercise CurrentExercise => CurrentExerciseSession?.exercise;

        /// <summary>
        /// Replaced by Submit with the feedback's highlights. RepeatExercise and VerifyActivation
        /// restore the list captured when the exercise started.
        /// </summary>
        List<Exercise.HighlightedWord> HighlightedWords { get; set; }

        List<Exercise.HighlightedWord> InitialHighlightedWords { get; set; }

        /// <summary>
        /// Keys are a badge title joined with its level. GetRecentAchivedBadge uses them so that
        /// each badge is reported once.
        /// </summary>
        List<string> ShownBadgeInfo { get; set; }
        #endregion Additional Controls

        /// <summary>
        /// Sets inputText to empty so that length-based members such as CanSubmit and the padding
        /// never see null. The other constructors chain here.
        /// </summary>
        public PracticeViewModel ()
        {
            InputText = string.Empty;

            ShownBadgeInfo = new List<string> ();
        }

        public PracticeViewModel (Unit unit) : this ()
        {
            PracticingUnit = unit;
        }

        public PracticeViewModel (BookViewModel subjectVM) : this ()
        {
            PracticingBookViewModel = subjectVM;
        }

        /// <summary>
        /// Read from the application config on every access, so a config change takes effect at
        /// once.
        /// </summary>
        private bool IsSkipButtonEnabled => Mobile.Tools.Application.Current.GetTarget.config.mobile.skipExerciseButtonEnabled;

        public bool IsOneTapExercise  => IsMultipleChoice || IsDragAndDrop || IsImageDistractors;

        /// <summary>
        /// The skip button appears on tap-the-word and one-tap exercises only while no correct
        /// choice has been made, and only when the config enables it.
        /// </summary>
        public bool IsActivationSkipButtonEnabled
            => (IsTapTheWord || IsOneTapExercise) && IsSkipButtonEnabled
            && !(IsActivatedCorrectAnswer || IsDragAndDropCorrectAnswer || IsMultipleChoiceCorrectAnswer || IsImageDistractorCorrectAnswer);

        public bool IsKeyboardSkipButtonEnabled => IsSkipButtonEnabled;

        public PracticeSession PracticeSession { get; private set; }

        public string SubjectName => CurrentExerciseSession?.subjectName ?? Localized.Practice.Dictionary;

        public string UnitName => CurrentExerciseSession.unitName ?? Localized.Practice.Dictionary;

        public HintsViewModel HintsViewModel { get; private set; }

        /// <summary>
        /// Holds the user's raw text. GapText, CanSubmit, Submit and the text-only ranges use it
        /// without padding.
        /// </summary>
        string inputText;

        /// <summary>
        /// The getter returns more than was set: the padding is appended. For example, on iOS "cat"
        /// reads back as "cat" plus three non-breaking spaces, six characters in all.
        /// </summary>
        public string InputText
        {
            get
            {
                return inputText + InputPadding;
            }
            set
            {
                inputText = value;
            }
        }

        /// <summary>
        /// Returns the character offset of a word in the displayed sentence, where the gap word is
        /// replaced by InputText. Non-gap words before wordIndex add their text and separator
        /// lengths. Words after the gap also add the padded input length and the gap's separator.
        /// Example: words "I"+" ", gap+" ", "run"; gap index 1; InputText 6 long. Word 2 starts at
        /// 6+1, then "I " adds 2, giving 9. The gap itself starts at 2.
        /// </summary>
        int GetInputPosition(int wordIndex)
        {
            if (CurrentExercise == null)
                return 0;

            var words = CurrentExercise.words;
            var gapWordIndex = CurrentExercise.gapWordIndex;
            var position = wordIndex > gapWordIndex ? InputText.Length + words[gapWordIndex].separator.Length : 0;

            for (int i = 0; i < wordIndex; i++)
                if (i != gapWordIndex)
                    position += words[i].text.Length + words[i].separator.Length;

            return position;
        }

        /// <summary>
        /// Uses the first non-null flag among sense card, multiple-choice correct option and
        /// picture headword, and false when none applies.
        /// </summary>
        public bool IsSingleWordExercise => CurrentFlashcardExercise?.isSingleWord
            ?? (CurrentExercise as MultipleChoiceExercise)?.correctOption?.isSingleWord
            ?? (CurrentExercise as PictureMultipleChoiceExercise)?.correctAnswerTitledImage?.headword?.isSingleWord
            ?? false;

        public string GapText => inputText;

        /// <summary>
        /// Index of the word tapped on a tap-the-word card. StartExerciseAsync resets it to -1
        /// before each exercise.
        /// </summary>
        public int ActivationInputWordIndex { get; set; }

        int InputPosition => CurrentExercise != null ? GetInputPosition(CurrentExercise.gapWordIndex) : 0;

        /// <summary>
        /// Android gets no padding. Other platforms get non-breaking spaces, which keep the gap
        /// wide enough to tap before much text is typed.
        /// </summary>
        string InputPadding => IsAndroid ? "" : StringExtentions.Repeat("\u00A0", InputPaddingLength);

        static readonly int InputPaddingEmptyLengthDefault = 10;
        static readonly int InputPaddingLengthDefault = 6;

        /// <summary>
        /// Typed text, or no give-up hint on offer, pads up to six characters: "ab" gets 4, seven
        /// characters get 0. Empty input with a give-up hint gets 10. This reads HintsViewModel, so
        /// off Android an exercise must have been started first.
        /// </summary>
        int InputPaddingLength => inputText.Length != 0 || this.HintsViewModel.GetGiveUpHintViewModel() == null
            ? Math.Max(0, InputPaddingLengthDefault - inputText.Length)
            : InputPaddingEmptyLengthDefault;

        /// <summary>
        /// InputBegin and InputEnd are zero-length caret positions at the start of the gap and just
        /// after the typed text, before the padding. InputRange spans the padding too.
        /// </summary>
        public Range InputBegin => Range.Create(InputPosition, 0);

        public Range InputEnd => Range.Create(InputPosition + inputText.Length, 0);

        public Range InputRange => Range.Create(InputPosition, InputText.Length);

        public Range TextRange => Range.Create(0, Text.Length);

        /// <summary>
        /// Covers only the typed characters inside the sentence. InputTextRange measures the same
        /// text from offset 0 of the input itself.
        /// </summary>
        public Range InputTextRangeInGap => Range.Create(InputPosition, inputText.Length);

        public Range InputTextRange => Range.Create(0, inputText.Length);

        /// <summary>
        /// Built from the padded InputText, so offsets from GetInputPosition index into this
        /// string.
        /// </summary>
        public string Text => CurrentExercise != null ? CurrentExercise.GetSentenceText(InputText) : string.Empty;

        public bool UsedSubmit => LatestFeedbackResult != null;


        public string ActivationText => CurrentExercise != null ? CurrentExercise.text : string.Empty;

        /// <summary>
        /// Skip wins over retype, and retype wins over continue.
        /// </summary>
        public string MainActionButtonTitle
        {
            get
            {
                if (IsActivationSkipButtonEnabled)
                    return Localized.Practice.Skip;

                if (CorrectAnswerWasShown)
                    return Localization.Translate("Retype answer");

                return Localization.Translate("Continue");
            }
        }

        /// <summary>
        /// The checks run in order and the first match decides. Sense normal/easy cards advance
        /// only after correct feedback; otherwise they fall through to the typed-answer cases.
        /// Presentation cards always submit activation. One-tap and tap-the-word exercises submit
        /// once a correct choice is recorded and skip before that. After the answer is shown the
        /// user must retype it. Otherwise submission is allowed only with non-empty input.
        /// </summary>
        public UIAction GetAction
        {
            get
            {
                if ((IsSenseNormal || IsSenseEasy) && CanProccedToNextExercise)
                {
                    return MainActions.startExercise;
                }

                if (IsSensePresentation)
                {
                    return MainActions.submitActivationAction;
                }

                if (IsTapTheWord)
                {
                    if (IsActivatedCorrectAnswer)
                    {
                        return MainActions.submitActivationAction;
                    }

                    return MainActions.skipActivation;
                }

                if (IsDragAndDrop)
                {
                    if (IsDragAndDropCorrectAnswer)
                        return MainActions.submitActivationAction;

                    return MainActions.skipActivation;
                }

                if (IsImageDistractors)
                {
                    if (IsImageDistractorCorrectAnswer)
                        return MainActions.submitActivationAction;

                    return MainActions.skipActivation;
                }

                if(IsMultipleChoice)
                {
                    if(IsMultipleChoiceCorrectAnswer)
                        return MainActions.submitActivationAction;

                    return MainActions.skipActivation;
                }

                if (CorrectAnswerWasShown)
                {
                    return MainActions.retypeAction;
                }

                return CanSubmit ? MainActions.submitAnswerAction : MainActions.noSubmitAnswerAction;
            }
        }

        public int StarsUsedCount => CurrentExerciseSession.greyStars;

        public int StarsTotalCount => FeedbackApiResult.MAXIMUM_STARS;

        public int StarsFilledCount { get; private set; }

        /// <summary>
        /// These read PracticeSession, so they need InitializeAsync to have completed.
        /// </summary>
        public int ExercisesCount => PracticeSession.exercisesCount;

        public int CurrentExerciseIndex => PracticeSession.currentExercise;

        public string ProgressDescription => $"{CurrentExerciseIndex}/{ExercisesCount} words";

        /// <summary>
        /// True when StartNextExerciseSession returned no exercise, or when none has been started
        /// yet.
        /// </summary>
        public bool IsForceFinished => CurrentExerciseSession == null;

        public bool IsSensePresentation => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.SENSE_CARD_PRESENTATION;

        public bool IsSenseEasy => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.SENSE_CARD_EASY;

        public bool IsSenseNormal => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.SENSE_CARD_NORMAL;

        public bool IsTapTheWord => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.TAP_THE_WORD;

        public bool IsGapExercise => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.GAP_EXERCISE;

        public bool IsActivation => IsTapTheWord || IsSensePresentation;

        public bool IsDragAndDrop => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.DRAG_AND_DROP;

        public bool IsMultipleChoice => CurrentExerciseSession != null &&
                                       (CurrentExerciseSession.exerciseType == UiExerciseType.MULTIPLE_CHOICE ||
                                       CurrentExerciseSession.exerciseType == UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT);

        public bool IsImageDistractors => CurrentExerciseSession != null && CurrentExerciseSession.exerciseType == UiExerciseType.PICTURE_MULTIPLE_CHOICE;

        /// <summary>
        /// Compared against the session's answer while ignoring case. The reset value -1 counts as
        /// no selection.
        /// </summary>
        public bool IsActivatedCorrectAnswer
            => CurrentExerciseSession != null && CurrentExerciseSession.IsCorrectAnswerIgnoreCase(ActivationInputWordIndex);

        /// <summary>
        /// A gap sentence with a non-empty phrase gives all the phrase's word indexes. Any other
        /// case gives just the gap index, which needs a current exercise.
        /// </summary>
        public List<int> CorrectAnswerIndexes
        {
            get
            {
                var sentence = CurrentExercise as GapSentenceExercise;

                if (sentence != null && sentence.phraseInSentence.Any())
                {
                    return sentence.phraseInSentence;
                }
                return new List<int> { CurrentExercise.gapWordIndex };
            }
        }

        /// <summary>
        /// The float cast avoids integer division: exercise 3 of 10 gives 0.3 and not 0.
        /// </summary>
        public float ExercisesProgress => (float)CurrentExerciseIndex / ExercisesCount;

        /// <summary>
        /// Only typed characters count, so padding alone never enables submit.
        /// </summary>
        public bool CanSubmit => inputText.Length > 0;

        /// <summary>
        /// Read by GetAction and MainActionButtonTitle to switch to the retype flow. It is set from
        /// outside this class.
        /// </summary>
        public bool CorrectAnswerWasShown = false;

        public bool SubmitAnswerJustPressed = false;

        /// <summary>
        /// Also true before initialization, so StartExerciseAsync does nothing until
        /// InitializeAsync has run.
        /// </summary>
        public bool IsFinished => !IsInitialized || PracticeSession.isComplete;

        public bool IsInitialized => PracticeSession != null;

        bool pv_canRamoveWord;

        public bool CanRemoveWord
        {
            get
            {
                return pv_canRamoveWord;
            }
            set
            {
                pv_canRamoveWord = value;
                OnCanRemoveWordChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public UiSense GetCurrentExerciseSense => new UiSense(CurrentExerciseSession.learningItemId.senseId);

        /// <summary>
        /// Reading this has a side effect: it takes the next unseen badge into RecentBadge and
        /// marks it shown. Two reads in a row can give different answers.
        /// </summary>
        public bool HasRecentBadge
        {
            get
            {
                RecentBadge = GetRecentAchivedBadge();

                return RecentBadge != null;
            }
        }

        public string GetGiveUpText => CurrentExerciseSession.GetTextForGiveupHint();

        public bool UsedGiveUpHint => CurrentExerciseSession.usedHints.Any(h => h is GiveUpHint);

        public Badge RecentBadge { get; set; }

        #region WordHighlighting
        /// <summary>
        /// Each highlighted word becomes a range that starts at its offset in the gap-substituted
        /// sentence and is as long as that word's own text.
        /// </summary>
        public IEnumerable<Highlight> Highlights
        {
            get
            {
                var highlights = new List<Highlight>();
                if (CurrentExercise == null)
                    return highlights;

                var words = CurrentExercise.words;

                foreach (var highlightedWord in HighlightedWords)
                {
                    var index = GetInputPosition(highlightedWord.wordIndex);
                    var lenght = words[highlightedWord.wordIndex].text.Length;

                    highlights.Add(new Highlight(highlightedWord.color, Range.Create(index, lenght)));
                }

                return highlights;
            }
        }

        #endregion //WordHighlighting

        #region DefaultHintProperties

        /// <summary>
        /// Rebuilt on every access from the session's default hints. Hints the factory cannot map
        /// to a view model are dropped.
        /// </summary>
        public List<IHintViewModel> DefaultHints => CurrentExerciseSession.defaultHint.Select(x => HintViewModelFactory.FromHint(x)).Where(a => a != null).ToList();

        public IHintViewModel GetDefaultHint => DefaultHints.FirstOrDefault();

        public bool DefaultHintWasShown = false;

        #endregion //DefaultHints

        #endregion UiProperties

        #region MultipleChoice

        /// <summary>
        /// A shuffled copy for display. Snippets keeps the correct order that TryAddSnippet checks
        /// against.
        /// </summary>
        public List<Snippet> RandomizedSnippets { get; private set; }

        public List<Snippet> Snippets => (CurrentExercise as DragAndDropExercise).snippets.ToList();

        public List<string> MultipleChoiceOptions { get; private set; }

        public List<PictureMultipleChoiceExercise.TitledImage> ImageDistractorsOptions { get; private set; }

        /// <summary>
        /// True once every snippet has been placed in order, which is when snippetIndex reaches the
        /// snippet count.
        /// </summary>
        public bool IsDragAndDropCorrectAnswer => IsDragAndDrop && snippetIndex == Snippets.Count;

        public bool IsMultipleChoiceCorrectAnswer { get; private set; }

        public bool IsImageDistractorCorrectAnswer { get; private set; }

        #endregion DragAndDrop.

        int snippetIndex;

        #region Custom Methods

        #region UI

        public TranslationHintViewModel TranslationHintViewModel => DefaultHints.FirstOrDefault(x => x is TranslationHintViewModel) as TranslationHintViewModel;

        public DefinitionHintViewModel DefinitionHintViewModel => DefaultHints.FirstOrDefault(x => x is DefinitionHintViewModel) as DefinitionHintViewModel;

        public AudioHintViewModel AudioHintViewModel => DefaultHints.FirstOrDefault(x => x is AudioHintViewModel) as AudioHintViewModel;

        public long UserXP  => UserProfile.Retrieve().experiencePoints.value;

        public bool ShowMicrophoneButton => false;

        /// <summary>
        /// With the American dictionary enabled, the audio profile language decides. Otherwise the
        /// English dialect setting decides. Anything not American gives "en-UK".
        /// </summary>
        public string SpeechRecognitionLocale => (Application.mobileConfig.enableAmericanDictionary
                                                  ? UserProfile.Retrieve().audioProfileLanguage == AudioGeoInfo.NorthAmericanEnglish
                                                  : UserProfile.Retrieve().GetEnglishDialect() == EnglishDialect.American)
        ? "en-US"
        : "en-UK";

        public Task SendFeedback(string title, string userMessage, FeedbackApiResult feedbackResult) =>
       CurrentExerciseSession.SubmitFeedbackReportAsync(title, userMessage, feedbackResult);

        #endregion //UI

        /// <summary>
        /// Initializes the practice session
        /// </summary>
        public async Task InitializeAsync()
        {
            // Only the first available source is used, in the same order as the constructors.
            if (PracticingUnit != null)
                PracticeSession = await PracticingUnit.StartPractice();
            else if (PracticingBookViewModel != null)
                PracticeSession = await PracticingBookViewModel.StartPractice();
            else
                PracticeSession = await MobileBackend.MobileFeedbackApi.PracticeSession.Create();
        }

        public bool SessionUnderWay => PracticeSession != null;

        /// <summary>
        /// False until a submission has been made, then follows that result's correctness.
        /// </summary>
        public bool CanProccedToNextExercise => LatestFeedbackResult != null ? LatestFeedbackResult.intelligentHint.isCorrectAnswer : false;

        /// <summary>
        /// Starts the next Exercise
        /// </summary>
        public async Task StartExerciseAsync()
        {
            // Reset before the finished check, so a stale tap index never carries over, even when
            // no new exercise starts.
            ActivationInputWordIndex = -1;
            if (IsFinished || !IsInitialized)
            {
                return;
            }
            LatestFeedbackResult = null;
            await StartNewExerciseAsync();
        }

        /// <summary>
        /// No result at all counts as allowed to proceed. Otherwise the answer must have been
        /// correct.
        /// </summary>
        public bool CanProceed(FeedbackApiResult result)
        {
            if (result == null)
            {
                return true;
            }
            else
            {
                return result.intelligentHint.isCorrectAnswer;
            }
        }
        /// <summary>
        /// Finishes the current practice session and marks it as complete
        /// </summary>
        public Task FinishSession() => PracticeSession?.OnPracticeSessionCompleted();

        /// <summary>
        /// Cancels the practice session
        /// </summary>
        public Task CancelSession() => PracticeSession?.OnPracticeSessionCanceled();

        /// <summary>
        /// Submit the current answer
        /// </summary>
        public async Task Submit(ExerciseSession.AnswerSourceName answerSource)
        {
            // The raw text is sent without padding. The state updates after this call all depend
            // on the returned result.
            LatestFeedbackResult = await CurrentExerciseSession.SubmitAnswerAsync(inputText, answerSource);

            HighlightedWords = LatestFeedbackResult.highlightedWords;

            StarsFilledCount = CurrentExerciseSession.filledStars;
            // Hints are reloaded from the session after each answer, so tap-the-word must strip
            // input hints again here as well as at exercise start.
            HintsViewModel.Reload(CurrentExerciseSession.availableHints, CurrentExerciseSession.usedHints);
            if (IsTapTheWord)
            {
                HintsViewModel.RemoveInputHints();
            }
            // Assigning this raises OnCanRemoveWordChanged before OnSubmitAnswer fires.
            CanRemoveWord = CanProccedToNextExercise;

            OnSubmitAnswer?.Invoke(this, LatestFeedbackResult);
        }

        /// <summary>
        /// Submits the exercise's own correct answer and then applies the session result to the
        /// practice session. CanRemoveWord is cleared first, which raises its event.
        /// </summary>
        public async Task Activate()
        {
            if (CurrentExercise != null)
            {
                CanRemoveWord = false;
                await CurrentExerciseSession.SubmitAnswerAsync(CurrentExercise.correctAnswer);
                await PracticeSession.ApplyExerciseResult(CurrentExerciseSession);
            }
        }

        public void Skip()
        {
            PracticeSession.Skip(CurrentExerciseSession.learningItemId);
        }

        public async Task RemoveFromPractice()
        {
            await PracticeSession.RemoveFromPractice(CurrentExerciseSession.learningItemId);
        }

        /// <summary>
        /// Restores the highlights captured at exercise start and drops those from the feedback.
        /// </summary>
        public void RepeatExercise()
        {
            HighlightedWords = InitialHighlightedWords;
        }

        /// <summary>
        /// The model records the hint first, then the view model, and handlers are notified last.
        /// </summary>
        public void UseHint(IHintViewModel hintViewModel)
        {
            CurrentExerciseSession.UseHint(hintViewModel.Model);
            HintsViewModel.UseHint(hintViewModel);
            OnUseHint?.Invoke(this, hintViewModel);
        }

        public void ToggleHint(IHintViewModel hintViewModel)
        {
            if (hintViewModel == null)
            {
                Debug.WriteLine("Hint is null, verify this case");
                return;
            }
            HintsViewModel.ToggleHintActivation(hintViewModel);
        }

        #region Activation
        public void VerifyActivation()
        {
            HighlightedWords = InitialHighlightedWords;
        }

        /// <summary>
        /// Maps a character offset in the plain exercise text, with no gap substitution, to a word
        /// index. Each word spans its text plus separator, and the end is inclusive, so a boundary
        /// offset goes to the earlier word. Words "I"+" " and "run": offsets 0–2 give 0 and 3–5
        /// give 1. Offsets past the text, or no exercise, give -1.
        /// </summary>
        public int GetSelectedWordIndex(int charIndex)
        {
            var selectedWordIndex = -1;
            if (CurrentExercise == null)
                return selectedWordIndex;

            var words = CurrentExercise.words;
            var maxWordLength = words.MaxBy(x => x.text.Length).text.Length;

            var start = 0;
            var end = 0;

            for (int i = 0; i < words.Count(); i++)
            {
                end = start + words[i].text.Length + words[i].separator.Length;

                if (charIndex >= start && charIndex <= end)
                {
                    selectedWordIndex = i;
                    break;
                }

                start += words[i].text.Length + words[i].separator.Length;
            }

            return selectedWordIndex;
        }

        public Range GetRangeAtWordIndex(int wordIndex)
        {
            Range range = new Range();

            if (CurrentExercise == null)
                return range;

            var words = CurrentExercise.words;
            var position = 0;
            //Iterate until sentenceWord index
            for (int i = 0; i < wordIndex; i++)
            {
                position += words[i].text.Length + words[i].separator.Length;
            }

            range.Location = position;
            range.Length = words[wordIndex].text.Length;
            return range;
        }
        #endregion //Activation

        /// <summary>
        /// The string argument is read as JSON and turned back into a view model by the simple JSON
        /// helpers.
        /// </summary>
        public static PracticeViewModel Deserialize (string key) => Json.DeserializeSimple<PracticeViewModel> (key);
        public static string Serialize (PracticeViewModel model) => Json.SerializeSimple (model);

        /// <summary>
        /// Pairs a highlight colour with the sentence range that Highlights computed for it.
        /// </summary>
        public class Highlight
        {
            public Exercise.HighlightingColor Type { get; private set; }

            public Range Range { get; private set; }

            public Highlight (Exercise.HighlightingColor type, Range range)
            {
                Type = type;
                Range = range;
            }
        }

        public enum ScrollButtonState
        {
            None = 0,
            Down = 1,
            Up = 2,
        }

        #region DragAndDrop

        /// <summary>
        /// Fetches the next exercise session. When none comes back, it returns and leaves the
        /// previous hints, input and options untouched. The resets below must follow the
        /// assignment, because the Init* methods read the type of the new exercise.
        /// </summary>
        async Task StartNewExerciseAsync()
        {
            CurrentExerciseSession = await PracticeSession.StartNextExerciseSession();
            if (CurrentExerciseSession == null)
            {
                return;
            }

            HighlightedWords = GetHighlightedWords();
            InitialHighlightedWords = HighlightedWords;

            // A fresh hints view model for every exercise, so used and toggled hints do not carry
            // over.
            HintsViewModel = new HintsViewModel(CurrentExerciseSession.availableHints, CurrentExerciseSession.usedHints);
            if (IsTapTheWord)
            {
                HintsViewModel.RemoveInputHints();
            }
            StarsFilledCount = 0;
            // Only presentation cards start out removable. Other exercises become removable
            // through Submit.
            CanRemoveWord = IsSensePresentation;
            DefaultHintWasShown = false;
            InputText = string.Empty;
            IsMultipleChoiceCorrectAnswer = false;
            IsImageDistractorCorrectAnswer = false;
            InitMultipleChoiceList();
            InitDragAndDropSnippets();
            InitImageDistractions();

            // Reset after the drag-and-drop snippets are built, so placement always starts from
            // the first snippet.
            snippetIndex = 0;
            if (CurrentExercise != null)
            {
                Debug.WriteLine("Correct Answer: {0}", CurrentExercise.correctAnswer.value);
            }
        }

        /// <summary>
        /// Accepts a snippet only when its text equals the next expected one, and then advances.
        /// With "un","do", trying "do" first returns false and the index stays at 0. Once all
        /// snippets are placed, any snippet returns true.
        /// </summary>
        public bool TryAddSnippet(Snippet snippet)
        {
            if (snippetIndex >= Snippets.Count)
            {
                return true;
            }
            var value = Snippets[snippetIndex].text.Equals(snippet.text);
            if (value)
            {
                snippetIndex++;
            }
            return value;
        }

        /// <summary>
        /// Compares the chosen option's text with the correct answer exactly and stores the outcome
        /// for GetAction and the skip button.
        /// </summary>
        public bool VerifyMultipleChoiceCorrectAnswer(int index)
        {
            IsMultipleChoiceCorrectAnswer = CurrentExercise.correctAnswer.value.Equals(MultipleChoiceOptions[index]);

            return IsMultipleChoiceCorrectAnswer;
        }

        public bool VerifyImageDistractorsCorrectAnswer(int index)
        {
            // The headword is explicitly converted to string before comparison with the answer
            // text.
            IsImageDistractorCorrectAnswer = CurrentExercise.correctAnswer.value.Equals((string)ImageDistractorsOptions[index].headword);

            return IsImageDistractorCorrectAnswer;
        }

        /// <summary>
        /// Returns a copy of the gap sentence's highlights, or an empty list for other exercises or
        /// when there are none.
        /// </summary>
        List<Exercise.HighlightedWord> GetHighlightedWords()
        {
            var gapWordsSentence = CurrentExercise as GapSentenceExercise;
            if (gapWordsSentence != null && gapWordsSentence.highlightedWords != null)
            {
                return gapWordsSentence.highlightedWords.ToList();
            }
            return new List<Exercise.HighlightedWord>();
        }

        /// <summary>
        /// The correct image is added to its distractors and the combined list is shuffled for
        /// display, so the user picks by index into ImageDistractorsOptions.
        /// </summary>
        void InitImageDistractions()
        {
            if (CurrentExerciseType != UiExerciseType.PICTURE_MULTIPLE_CHOICE)
                return;
            
            var imageDistractors = CurrentExercise as PictureMultipleChoiceExercise;

            if (imageDistractors == null)
                return;

            var options = imageDistractors.GetDistractors().ToList();
            options.Insert(0, imageDistractors.correctAnswerTitledImage);
            options.Randomize().ToList();
            ImageDistractorsOptions = options.Randomize().ToList();
        }

        void InitMultipleChoiceList()
        {
            if (CurrentExerciseType != UiExerciseType.MULTIPLE_CHOICE
                && CurrentExerciseType != UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT)
                return;

            // Options are converted to their word text, and the correct answer is inserted before
            // shuffling, so VerifyMultipleChoiceCorrectAnswer can compare by index.
            var options = (CurrentExercise as MultipleChoiceExercise).options.Select(x => x.ToWord().value).ToList() ;
            options.Insert(0, CurrentExercise.correctAnswer.value);
            MultipleChoiceOptions = options.Randomize().ToList();
        }

        void InitDragAndDropSnippets()
        {
            if (CurrentExerciseType != UiExerciseType.DRAG_AND_DROP)
                return;

            // If the shuffle reproduces the original order, it is shuffled once more. Only one
            // retry is made.
            RandomizedSnippets = (CurrentExercise as DragAndDropExercise).snippets.Randomize().ToList();
            if (RandomizedSnippets.ToArray().SequenceEqual((CurrentExercise as DragAndDropExercise).snippets))
            {
                RandomizedSnippets = (CurrentExercise as DragAndDropExercise).snippets.Randomize().ToList();
            }
        }

        #endregion
        #region Badges

        /// <summary>
        /// Walks received badges in order and returns the first whose title-plus-level key has not
        /// been reported yet, recording that key. The same badge at a new level therefore counts as
        /// new. Returns null when there is no session or every badge has been reported.
        /// </summary>
        Badge GetRecentAchivedBadge()
        {
            Badge recentlyAchievedBadge = null;

            if (PracticeSession != null)
            {
                foreach (var badge in PracticeSession.receivedBadges)
                {
                    if (!ShownBadgeInfo.Contains(badge.title + badge.level.ToString()))
                    {
                        ShownBadgeInfo.Add(badge.title + badge.level.ToString());
                        recentlyAchievedBadge = badge;
                        break;
                    }
                }
            }
            return recentlyAchievedBadge;
        }
        #endregion

       public bool IsOnSummaryScreen { get; set; }
    }
    #endregion

}
