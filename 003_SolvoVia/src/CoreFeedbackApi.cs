/*
 * Models the exercises, hints and feedback of a vocabulary practice session, and adds a standalone
 * spell checker. An ExerciseSessionCreationInfo bundles the learner's progress, registration data
 * and preferences. An ExerciseSession pairs that info with one Exercise subtype and a UI exercise
 * type, then tracks stars, attempts and used hints. Each hint subclass is built from a session,
 * and BaseHint turns a cost percentage into stars using the session's remaining earnable stars.
 * Each Exercise subtype's GetDefaultHints chooses which of the session's available hints to show
 * first, based on the user's default-hint preference and the exercise type. SpellChecker offers
 * Soundex comparison, edit distance and dictionary-checked spelling suggestions, independent of
 * the session types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.ExerciseContent;
using SolvoVia.Nlp;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using static SolvoVia.Dictionaries;
using JetBrains.Annotations;

namespace SolvoVia
{
    /// <summary>
    /// Static container for the session model, whose types are nested and so referenced as
    /// CoreFeedbackApi.X. Being static and non-generic, it can also host the extension methods on
    /// Feedback.Color.
    /// </summary>
    public static class CoreFeedbackApi
    {
        /// <summary>
        /// Only Green passes this check, so Grey is neither green nor red-or-yellow.
        /// </summary>
        public static bool IsGreen(this Feedback.Color color)
        {
            return color == Feedback.Color.Green;
        }

        /// <summary>
        /// Grey and Green both return false, so a Grey feedback falls outside both helpers.
        /// </summary>
        public static bool IsRedOrYellow(this Feedback.Color color)
        {
            return color == Feedback.Color.Red || color == Feedback.Color.Yellow;
        }

        /// <summary>
        /// One fragment of a correct answer for drag-and-drop. Its SnippetType says whether the
        /// fragment starts the word, sits in the middle, ends it, or is the whole word.
        /// </summary>
        public class Snippet
        {
            public readonly string text;
            public readonly SnippetType type;

            public Snippet(string text, SnippetType type)
            {
                // Surrounding whitespace is trimmed so padding in the source text cannot change
                // the snippet. A null text throws here.
                this.text = text.Trim();
                this.type = type;
            }

            /// <summary>
            /// Shows the text in quotes, with a bar on each side that is a word boundary. For text
            /// ab, START gives |"ab", END gives "ab"|, FULL_WORD gives |"ab"| and MIDDLE gives
            /// "ab".
            /// </summary>
            public override string ToString()
            {
                var jumbledWord = "\"" + text + "\"";
                if (type == SnippetType.START || type == SnippetType.FULL_WORD) jumbledWord = "|" + jumbledWord;
                if (type == SnippetType.END || type == SnippetType.FULL_WORD) jumbledWord = jumbledWord + "|";
                return jumbledWord;
            }
        }

        /// <summary>
        /// The whole correct answer is stored as the single sentence word at gap index 0 with
        /// Pos.UNKNOWN, so correctAnswer returns that phrase and the snippets are kept alongside.
        /// </summary>
        public class DragAndDropExercise : Exercise
        {
            public readonly Snippet[] snippets;

            /// <summary>
            /// Parameterless constructor for serializers. The readonly snippets field stays null
            /// until it is filled from data.
            /// </summary>
            [UsedImplicitly]
            public DragAndDropExercise()
            {
            }

            public DragAndDropExercise(LearningItemId learningItemId, Snippet[] snippets, Phrase correctAnswer) : base(
                learningItemId, 0, Pos.UNKNOWN, new[] {new SentenceWord(correctAnswer.value, "")})
            {
                this.snippets = snippets;
            }

            /// <summary>
            /// Keeps the base ordering of translation and definition hints unchanged, materialized
            /// into a list.
            /// </summary>
            public override IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType, UserDefaultHint userDefaultHint, List<BaseHint> availableHints)
            {
                return base.GetDefaultHints(exerciseType, userDefaultHint, availableHints).ToList();
            }
        }

        /// <summary>
        /// Holds the option phrases and the correct phrase separately; the correct phrase also
        /// becomes the single sentence word at gap index 0.
        /// </summary>
        public class MultipleChoiceExercise : Exercise
        {
            public readonly Phrase[] options;
            public readonly Phrase correctOption;

            [UsedImplicitly]
            public MultipleChoiceExercise()
            {
            }

            public MultipleChoiceExercise(LearningItemId learningItemId, Phrase correctAnswer, Phrase[] options) : base(
                learningItemId, 0, Pos.UNKNOWN, new[] {new SentenceWord(correctAnswer.value, "")})
            {
                // The constructor checks that exactly three options are passed; correctOption is
                // stored apart from them.
                AlpDebug.Verify(options.Length == 3);
                this.options = options;
                correctOption = correctAnswer;
            }

            public override IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType, UserDefaultHint userDefaultHint,
                                                                  List<BaseHint> availableHints)
            {
                // The base list is materialized so it can be trimmed or extended below. It holds
                // at most two hints: translation and definition, in preference order.
                var hints = base.GetDefaultHints(exerciseType, userDefaultHint, availableHints).ToList();
                // For the audio-prompt variant, the result keeps only the first base hint and then
                // appends the word-level audio hint. That audio hint is checked to be among the
                // available hints.
                if (exerciseType == UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT)
                {
                    var audioHint = availableHints.FirstOrDefault(h => h is WordLevelAudioHint);
                    AlpDebug.Verify(audioHint != null);
                    return hints.Take(1).Concat(audioHint);
                }
                else
                {
                    // In other variants, a picture hint (when available) takes the second slot.
                    // For example, [translation, definition] becomes [translation, picture], and
                    // [definition] becomes [definition, picture].
                    var pictureHint = availableHints.FirstOrDefault(n => n is PictureHint);
                    if (pictureHint != null)
                    {
                        if (hints.Count == 2)
                            hints.RemoveAt(1);
                        hints.Add(pictureHint);
                    }
                    return hints;
                }
            }
        }

        /// <summary>
        /// Picture-based multiple choice: the correct TitledImage plus a pool of distractor images,
        /// with the correct headword as the single sentence word.
        /// </summary>
        public class PictureMultipleChoiceExercise : Exercise, TextDb.IQueryable
        {
            /// <summary>
            /// The pool is shuffled once at construction, so every later call on the same instance
            /// sees the same order.
            /// </summary>
            readonly TitledImage[] distractors;
            public readonly TitledImage correctAnswerTitledImage;
            public readonly bool culturalSensitiveUser;

            /// <summary>
            /// Returns the first three of the shuffled pool. The constructor checks that at least
            /// three exist, so the result has exactly three entries.
            /// </summary>
            public TitledImage[] GetDistractors()
            {
                return distractors.Take(3).ToArray();
            }

            /// <summary>
            /// Returns the stored array itself rather than a copy, so callers see every candidate
            /// in the shuffled order.
            /// </summary>
            public TitledImage[] GetAllPossibleDistractors()
            {
                return distractors;
            }

            [UsedImplicitly]
            public PictureMultipleChoiceExercise()
            {
            }

            public PictureMultipleChoiceExercise(LearningItemId learningItemId, TitledImage correctAnswer,
                                                 TitledImage[] distractors, bool culturalSensitiveUser) : base(
                learningItemId, 0, Pos.UNKNOWN, new[] { new SentenceWord(correctAnswer.headword.value, "") })
            {
                // At least three distractors must be supplied, because GetDistractors takes three.
                AlpDebug.Verify(distractors.Length >= 3);
                // Stores the pool in the order produced by Randomize, materialized into an array
                // so that order is fixed for the instance's lifetime.
                this.distractors = distractors.Randomize().ToArray();
                this.correctAnswerTitledImage = correctAnswer;
                this.culturalSensitiveUser = culturalSensitiveUser;
            }

            public override IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType, UserDefaultHint userDefaultHint,
                                                                  List<BaseHint> availableHints)
            {
                // Uses the base translation and definition ordering unchanged, as a list.
                return base.GetDefaultHints(exerciseType, userDefaultHint, availableHints).ToList();
            }

            /// <summary>
            /// Pairs a headword with the image file that shows it. Code outside this class creates
            /// instances through Create, because the two-argument constructor is private.
            /// </summary>
            public class TitledImage
            {
                public readonly Phrase headword;
                public readonly string imageFileName;

                public static TitledImage Create(Phrase headword, string imageFileName)
                {
                    return new TitledImage(headword, imageFileName);
                }

                [UsedImplicitly]
                public TitledImage()
                {
                }

                TitledImage(Phrase headword, string imageFileName)
                {
                    this.headword = headword;
                    this.imageFileName = imageFileName;
                }

                /// <summary>
                /// Uses Phrase's explicit string conversion. The output reads as the headword
                /// followed by the file name in parentheses.
                /// </summary>
                public override string ToString()
                {
                    return (string)headword + " (" + imageFileName + ")";
                }
            }
        }

        /// <summary>
        /// Flash-card exercise built from a headword phrase split into words, with one of them
        /// marked as the answer word.
        /// </summary>
        public class SenseCardExercise : Exercise
        {
            /// <summary>
            /// Private constructor so that only serializers can create an empty instance.
            /// </summary>
            [UsedImplicitly]
            private SenseCardExercise()
            {
            }

            /// <summary>
            /// True when the headword phrase consists of exactly one word.
            /// </summary>
            public bool isSingleWord => words.Length == 1;

            /// <summary>
            /// Pattern splits the headword into separate words, and gapwordIndex picks which of
            /// them counts as the answer.
            /// </summary>
            internal SenseCardExercise(LearningItemId learningItemId_, int gapwordIndex, Phrase headwordPhrase_,
                                       Pos correctAnswerPos)
                : base(learningItemId_, gapwordIndex, correctAnswerPos, new Pattern(headwordPhrase_.value).separatedWords)
            {
            }


            /// <summary>
            /// Extends the base ordering with a picture hint in the middle. A Definition preference
            /// yields definition, picture, translation; Translation or None yields translation,
            /// picture, definition. Missing hints are skipped, and any other preference yields
            /// nothing. As an iterator, it does the lookups only when enumerated.
            /// </summary>
            public override IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType,
                                                                  UserDefaultHint userDefaultHint,
                                                                  List<BaseHint> availableHints)
            {
                var translationHint = availableHints.FirstOrDefault(n => n is TranslationHint);
                var pictureHint = availableHints.FirstOrDefault(n => n is PictureHint);
                var definitionHint = availableHints.FirstOrDefault(n => n is DefinitionHint);

                if (userDefaultHint == UserDefaultHint.Definition)
                {
                    if (definitionHint != null) yield return definitionHint;
                    if (pictureHint != null) yield return pictureHint;
                    if (translationHint != null) yield return translationHint;
                }

                if (userDefaultHint == UserDefaultHint.Translation || userDefaultHint == UserDefaultHint.None)
                {
                    if (translationHint != null) yield return translationHint;
                    if (pictureHint != null) yield return pictureHint;
                    if (definitionHint != null) yield return definitionHint;
                }
            }

            /// <summary>
            /// Uses the whole headword text rather than just the gap word. It is tagged with the
            /// sense's first part of speech when a sense exists, and Pos.UNKNOWN otherwise.
            /// </summary>
            public override PosTaggedWord phoneticPhraseText => new PosTaggedWord(text.value,
                                                                                  gapWordSense != null
                                                                                      ? gapWordSense.pos.First()
                                                                                      : Pos.UNKNOWN);
        }

        /// <summary>
        /// Sentence with one gap word, plus highlighting, ordering, source, dialect and optional
        /// subject, and optionally a multi-word phrase inside the sentence.
        /// </summary>
        public class GapSentenceExercise : Exercise, TextDb.IQueryable
        {
            public readonly SourceType sourceType;
            public readonly int order;
            public readonly EnglishDialect englishDialect;
            [CanBeNull] public readonly SubjectId subjectId;

            [NotNull] public readonly HighlightedWord[] highlightedWords;

            /// <summary>
            /// Sentences from the automated source report no sense. As a result,
            /// TranslationHint.Create returns null for them and the phonetic phrase falls back to
            /// Pos.UNKNOWN.
            /// </summary>
            public override MobileSense gapWordSense => sourceType == SourceType.automated ? null : base.gapWordSense;

            /// <summary>
            /// Holds a parsed form of the sentence computed elsewhere; it is marked Transient.
            /// </summary>
            [Transient] internal Object cachedParsedSentence;

            /// <summary>
            /// Serializer-only constructor. It hands the base Int32.MaxValue as the gap index and
            /// null for the id, part of speech and words.
            /// </summary>
            [UsedImplicitly]
            GapSentenceExercise() : base(null, Int32.MaxValue, null, null)
            {
            }

            /// <summary>
            /// Indices into words that form the target phrase. When the list is non-empty, tapping
            /// any of those words counts as correct, and together they make up the phonetic phrase
            /// text.
            /// </summary>
            public List<int> phraseInSentence = new List<int>();

            [Obsolete("Only call this from GapSentenceExerciseServer")]
            internal GapSentenceExercise(SentenceWord[] words_, int gapWordIndex_, PosTaggedWord correctAnswer,
                                         IEnumerable<HighlightedWord> highlightedWords_,
                                         LearningItemId learningItemId_, int order, SourceType sourceType,
                                         EnglishDialect englishDialect, SubjectId subjectId,
                                         IEnumerable<int> phraseInSentence_)
                : base(learningItemId_, gapWordIndex_, correctAnswer.pos, words_)
            {
                // ToArray and AddRange copy the caller's sequences, so later changes to them don't
                // reach the exercise.
                highlightedWords = highlightedWords_.ToArray();
                this.order = order;
                this.sourceType = sourceType;
                this.englishDialect = englishDialect;
                this.subjectId = subjectId;
                phraseInSentence.AddRange(phraseInSentence_);
            }

            /// <summary>
            /// Yields at most one hint. The choice follows the user's preference, with a
            /// tap-the-word audio fallback.
            /// </summary>
            public override IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType, UserDefaultHint userDefaultHint, List<BaseHint> availableHints)
            {
                BaseHint hintToShow = null;
                switch (userDefaultHint)
                {
                    // A Translation preference falls back to the definition hint when no
                    // translation hint exists.
                    case UserDefaultHint.Translation:
                        hintToShow = availableHints.FirstOrDefault(h => h is TranslationHint) ?? 
                                     availableHints.FirstOrDefault(h => h is DefinitionHint);
                        break;
                    case UserDefaultHint.Definition:
                        hintToShow = availableHints.FirstOrDefault(h => h is DefinitionHint);
                        break;
                    // With no preference, only tap-the-word exercises get a default, which is the
                    // definition hint.
                    case UserDefaultHint.None:
                        if (exerciseType == UiExerciseType.TAP_THE_WORD)
                            hintToShow =availableHints.FirstOrDefault(h => h is DefinitionHint);
                        break;
                    // Any other preference ends the sequence at once, so the audio fallback below
                    // is skipped too.
                    default:
                        yield break;
                }
                // Tap-the-word falls back to audio when nothing was picked. For example, a
                // Definition preference with no definition hint yields the word-level audio hint.
                if (hintToShow == null && exerciseType == UiExerciseType.TAP_THE_WORD)
                    hintToShow = availableHints.FirstOrDefault(h => h is WordLevelAudioHint);
                if (hintToShow == null)
                    yield break;
                yield return hintToShow;
            }

            /// <summary>
            /// Either a word of the phrase or the gap word itself is accepted, matched by position.
            /// </summary>
            public override bool IsCorrectAnswerIgnoreCase(int activationInputIndex)
            {
                return phraseInSentence.Contains(activationInputIndex) ||
                       base.IsCorrectAnswerIgnoreCase(activationInputIndex);
            }

            public override PosTaggedWord phoneticPhraseText
            {
                get
                {
                    // With no phrase indices, the base behaviour applies, which is the correct
                    // answer alone.
                    if (!phraseInSentence.Any())
                        return base.phoneticPhraseText;
                    // Joins the phrase words in list order with single spaces. For the words He,
                    // took, off and indices [1, 2], this gives "took off".
                    var phrase = string.Join(" ", phraseInSentence.Select(n => words[n].text));
                    return new PosTaggedWord(phrase,gapWordSense != null ? gapWordSense.pos.First(): Pos.UNKNOWN);
                }
            }
        }

        /// <summary>
        /// Base of every exercise kind: a sentence as words with one gap index. The correct answer,
        /// the full text and the wildcarded text are all derived from these. Equality comes from
        /// the ReflectionEquatable base.
        /// </summary>
        public abstract class Exercise : ReflectionEquatable<Exercise>
        {
            /// <summary>
            /// The learning item id is indexed case-sensitively for TextDb queries.
            /// </summary>
            [TextDb.Indexed(TextDb.Indexed.ComparerType.CASE_SENSITIVE)]
            [NotNull]
            public readonly LearningItemId learningItemId;

            public readonly int gapWordIndex;
            public readonly SentenceWord[] words;

            protected readonly Pos correctAnswerPos;

            /// <summary>
            /// Defaults to the sense carried by the learning item id; GapSentenceExercise overrides
            /// this to hide it for automated sentences.
            /// </summary>
            [CanBeNull]
            public virtual MobileSense gapWordSense => learningItemId.sense;

            /// <summary>
            /// Recomputed on every access from the gap word and the stored part of speech.
            /// gapWordIndex must be a valid index into words.
            /// </summary>
            public PosTaggedWord correctAnswer => new PosTaggedWord(words[gapWordIndex].text, correctAnswerPos);

            public PosTaggedWord phoneticText => correctAnswer;

            /// <summary>
            /// Subclasses override this to widen the spoken text to a phrase or a whole headword.
            /// </summary>
            public virtual PosTaggedWord phoneticPhraseText => phoneticText;

            /// <summary>
            /// Rebuilt from the words on every access.
            /// </summary>
            public Sentence text => SentenceWord.BuildSentence(words);

            /// <summary>
            /// Matches by word position only, so the text of the word plays no part.
            /// </summary>
            public virtual bool IsCorrectAnswerIgnoreCase(int activationInputIndex)
            {
                return gapWordIndex == activationInputIndex;
            }

            protected Exercise()
            {
            }

            protected Exercise(LearningItemId learningItemId_, int gapWordIndex_, Pos correctAnswerPos_,
                               SentenceWord[] words_)
            {
                learningItemId = learningItemId_;
                gapWordIndex = gapWordIndex_;
                words = words_;
                correctAnswerPos = correctAnswerPos_;
            }

            /// <summary>
            /// Default ordering for the first hints. A Definition preference gives definition then
            /// translation; Translation or None gives translation then definition. Missing hints
            /// are skipped, and other preferences yield nothing. This is a lazy iterator, so
            /// nothing is looked up until it is enumerated.
            /// </summary>
            public virtual IEnumerable<BaseHint> GetDefaultHints(UiExerciseType exerciseType, UserDefaultHint userDefaultHint,
                                                                 List<BaseHint> availableHints)
            {
                var translationHint = availableHints.FirstOrDefault(n => n is TranslationHint);
                var definitionHint = availableHints.FirstOrDefault(n => n is DefinitionHint);

                if (userDefaultHint == UserDefaultHint.Definition)
                {
                    if (definitionHint != null) yield return definitionHint;
                    if (translationHint != null) yield return translationHint;
                }

                if (userDefaultHint == UserDefaultHint.Translation || userDefaultHint == UserDefaultHint.None)
                {
                    if (translationHint != null) yield return translationHint;
                    if (definitionHint != null) yield return definitionHint;
                }
            }

            public Sentence GetSentenceText(Word answer)
            {
                // Builds the sentence with the gap word replaced by a SentenceWord made from
                // answer and the original word. The other words keep their positions.
                return SentenceWord.BuildSentence(words.ReplaceAt(gapWordIndex, w => new SentenceWord(answer, w)).ToArray());
            }

            // Wildcarded sentences are only used internally
            internal Sentence wildcardedText
            {
                // Marks the answer with a trailing asterisk. For a correct answer of "run", the
                // gap shows "run*".
                get { return GetSentenceText(new Word(correctAnswer.value + "*")); }
            }

            public override string ToString()
            {
                // Appends the sense id in parentheses when a sense exists. A sense with a null id
                // gives " ()".
                return wildcardedText + (gapWordSense != null ? " (" + (gapWordSense.id?.ToString() ?? "") + ")" : "");
            }

            /// <summary>
            /// Marks one word of a sentence, by index, with a highlighting color. Equality is by
            /// value, over the index and the color.
            /// </summary>
            public class HighlightedWord
            {
                protected bool Equals(HighlightedWord other)
                {
                    return wordIndex == other.wordIndex && color == other.color;
                }

                public override bool Equals(object obj)
                {
                    if (ReferenceEquals(null, obj)) return false;
                    if (ReferenceEquals(this, obj)) return true;
                    // Requires the exact same runtime type, so an instance of a subclass never
                    // equals a plain HighlightedWord.
                    if (obj.GetType() != GetType()) return false;
                    return Equals((HighlightedWord)obj);
                }

                public override int GetHashCode()
                {
                    unchecked
                    {
                        // Combines the index, multiplied by 397, with the color using XOR. The
                        // unchecked block lets large indices wrap instead of throwing.
                        return (wordIndex * 397) ^ (int)color;
                    }
                }

                [Required]
                public int wordIndex { get; }

                [Required]
                public HighlightingColor color { get; }

                public HighlightedWord(int wordIndex, HighlightingColor color)
                {
                    this.wordIndex = wordIndex;
                    this.color = color;
                }

                public override string ToString()
                {
                    return color + " " + wordIndex;
                }
            }

            #region Extra

            /// <summary>
            /// Bold sits alongside the three colors as another highlighting option.
            /// </summary>
            public enum HighlightingColor
            {
                Red,
                Yellow,
                Green,
                Bold
            }

            #endregion
        }

        #region ExerciseSession infout

        /// <summary>
        /// Everything needed to build an exercise session. It is passed as an RPC parameter and
        /// checked through IsValid.
        /// </summary>
        public class ExerciseSessionCreationInfo : SolvoVia.Web.IRpcParameterValidation
        {
            public bool IsValid()
            {
                // Requires progress data and a non-blank user id. Registration data may be missing
                // only for one fixed automated-client user id.
                return (learningItemProgress != null) && (!string.IsNullOrWhiteSpace(userId.value)) &&
                       (userData != null || userId.value == "JallatiaAutomatedClient");
            }

            public readonly LearningItemProgressData learningItemProgress;

            /// <summary>
            /// The user id is not readonly, unlike most of the other fields here.
            /// </summary>
            public UserId userId;
            public readonly string practiceSessionId;

            [CanBeNull] public readonly SubjectId subjectId;
            [CanBeNull] public readonly string subjectName;
            [CanBeNull] public readonly string unitName;
            [CanBeNull] public readonly CefrLevel[] subjectCefrLevels;
            /// <summary>
            /// Both lists start empty for instances created by serializers. The full constructor
            /// replaces them with whatever lists the caller passes.
            /// </summary>
            public List<PublisherBrandingConfiguration.Freemium.FeatureId> availableFeatureIds = new List<PublisherBrandingConfiguration.Freemium.FeatureId>();
            public List<Language> userLanguages = new List<Language>();

            public readonly Common.Platform.PlatformType platformType;

            public UserProfileData.RegistrationData userData;
            public UserDefaultHint userDefaultHint;
            public Oxford.AudioGeoInfo audioProfileLanguage;
            public EnglishDialect englishDialect;

            /// <summary>
            /// These forward to userData, so they throw a NullReferenceException whenever userData
            /// is null.
            /// </summary>
            public Language nativeLanguage => userData.nativeLanguage;
            public PublisherBranding publisherBranding => userData.publisherBranding;

            public CulturalRegions userCulturalRegion => userData.culturalRegion;


            /// <summary>
            /// Constructor for serializers; it leaves the readonly fields at their defaults.
            /// </summary>
            [UsedImplicitly]
            internal ExerciseSessionCreationInfo()
            {

            }

            public ExerciseSessionCreationInfo(
                string practiceSessionId_,
                LearningItemProgressData learningItemProgress_,
                UserProfileData.RegistrationData registrationData_,
                UserDefaultHint userDefaultHint_,
                Oxford.AudioGeoInfo audioProfileLanguage_,
                EnglishDialect englishDialect_,
                [CanBeNull] SubjectId subjectId_,
                [CanBeNull] string subjectName_,
                [CanBeNull] string unitName_,
                [CanBeNull] CefrLevel[] subjectCefrLevels_,
                List<PublisherBrandingConfiguration.Freemium.FeatureId> availableFeatureIds_,
                List<Language> userLanguages_

            )
            {
                practiceSessionId = practiceSessionId_;

                learningItemProgress = learningItemProgress_;
                userData = registrationData_;
                userDefaultHint = userDefaultHint_;
                audioProfileLanguage = audioProfileLanguage_;
                englishDialect = englishDialect_;

                // The user id is read from the registration data, so registrationData_ must not be
                // null here.
                userId = userData.userId;
                // Records the platform this process runs on, rather than a value passed in.
                platformType = Common.Platform.type;

                // The registration data is expected to carry a publisher branding, which
                // publisherBranding and the hint factories read later.
                AlpDebug.Verify(userData.publisherBranding != null);

                this.subjectId = subjectId_;
                this.subjectName = subjectName_;
                this.unitName = unitName_;
                subjectCefrLevels = subjectCefrLevels_;
                availableFeatureIds = availableFeatureIds_;
                userLanguages = userLanguages_;
            }

            /// <summary>
            /// Builds session info for tests and tools. It has a fresh GUID session id, dummy
            /// progress at the given phase, British dialect, no subject, no CEFR levels, and only
            /// the GapExercise feature.
            /// </summary>
            public static ExerciseSessionCreationInfo CreateDummy(
                UserId userId,
                LearningItemId learningItemId,
                PublisherBranding publisherBranding,
                UserDefaultHint defaultHint = UserDefaultHint.None,
                int phase = 2,
                UserProfileData.RegistrationData registrationData = null,
                Oxford.AudioGeoInfo audioProfileLanguage = Oxford.AudioGeoInfo.Unknown,
                [CanBeNull] List<Language> userLanguages = null)
            {
                // With no registration data given, it creates one for userId with German as the
                // native language. When registration data is passed, that data wins and its own
                // userId is used.
                var rd = registrationData ?? new UserProfileData.RegistrationData(userId, publisherBranding, Common.Platform.type.ToUserOrigin()).SetNativeLanguage(Language.GERMAN);
                // A null language list becomes an empty one, so TranslationHint.Create can
                // enumerate it.
                if (userLanguages == null)
                    userLanguages = new List<Language>();

                var availableFeatureIds = new List<PublisherBrandingConfiguration.Freemium.FeatureId>
                {
                    new PublisherBrandingConfiguration.Freemium.FeatureId("GapExercise")
                };
                return new ExerciseSessionCreationInfo(Guid.NewGuid().ToString(),
                                                       LearningItemProgressData.CreateDummyProgress(learningItemId,
                                                                                                    phase),
                                                       rd, defaultHint, audioProfileLanguage, EnglishDialect.British,
                                                       null, null, null, new CefrLevel[0], availableFeatureIds, userLanguages);
            }
        }

        /// <summary>
        /// Inputs for building a practice session: the user's profile, whether the practice is
        /// limited to a unit, recently practised items and items that are due.
        /// </summary>
        public class PracticeSessionCreationInfo : SolvoVia.Web.IRpcParameterValidation
        {
            public readonly UserProfileData userProfile;
            public readonly bool isUnitSpecificPractice;
            public readonly LearningItemId[] lastPracticedItems;
            public readonly LearningItemProgressData[] dueItems;

            /// <summary>
            /// Accepts every instance; no field is checked.
            /// </summary>
            public bool IsValid()
            {
                return true;
            }

            [UsedImplicitly]
            internal PracticeSessionCreationInfo()
            {
            }

            public PracticeSessionCreationInfo(
                UserProfileData userProfile_,
                bool isUnitSpecificPractice_,
                LearningItemId[] lastPracticedItems_,
                LearningItemProgressData[] dueItems_
            )
            {
                this.isUnitSpecificPractice = isUnitSpecificPractice_;
                this.lastPracticedItems = lastPracticedItems_;
                this.dueItems = dueItems_;
                this.userProfile = userProfile_;
            }
        }

        #endregion

        #region Exercise session

        /// <summary>
        /// Where a drag-and-drop snippet sits within its word, which decides the boundary bars
        /// Snippet.ToString draws.
        /// </summary>
        public enum SnippetType
        {
            START,
            MIDDLE,
            END,
            FULL_WORD
        }

        /// <summary>
        /// A colored feedback message. Callers test the color through the IsGreen and IsRedOrYellow
        /// extensions.
        /// </summary>
        public class Feedback
        {
            public enum Color
            {
                Grey,
                Red,
                Yellow,
                Green
            }

            [Required]
            public Color color { get; set; }
            [Required]
            public string text { get; set; }

            /// <summary>
            /// Serializer constructor; it defaults to Grey with empty text.
            /// </summary>
            [UsedImplicitly]
            private Feedback() : this(Color.Grey, "")
            {
            }

            public Feedback(Color color, string text)
            {
                this.color = color;
                this.text = text;
            }

            /// <summary>
            /// Builds a new Grey instance with translated text on every access.
            /// </summary>
            public static Feedback none => new Feedback(Color.Grey, Localization.Translate("There is no feedback in this category"));

            public override string ToString()
            {
                return "[" + color + "] " + text;
            }
        }

        #region Hint

        /// <summary>
        /// Base of all hints: a star cost plus a name and a description. Equality and hashing use
        /// only the name and description, so hints with equal texts are equal even with different
        /// costs or payloads. The object overload of Equals also demands the same runtime type,
        /// while the typed overload does not.
        /// </summary>
        [SkipValidateEquals]
        public abstract class BaseHint : IEquatable<BaseHint>
        {
            /// <summary>
            /// Cost levels given as percentages of the stars the session can still earn.
            /// </summary>
            protected const int FREE_HINT_COST = 0;
            protected const int CHEAP_HINT_COST = 25;
            protected const int MEDIUM_HINT_COST = 50;
            protected const int EXPENSIVE_HINT_COST = 75;

            /// <summary>
            /// The setter is internal, so code in the same assembly can change a hint's cost after
            /// construction.
            /// </summary>
            [Required]
            public int cost { get; internal set; }

            [Required]
            public string name { get; }

            [Required]
            public string description { get; }

            public bool Equals(BaseHint other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;

                return string.Equals(name, other.name) && string.Equals(description, other.description);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((BaseHint)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Null texts hash as 0. The name hash is multiplied by 397 and combined with
                    // the description hash using XOR, inside unchecked so the multiplication can
                    // wrap.
                    return ((name != null ? name.GetHashCode() : 0) * 397) ^ (description != null ? description.GetHashCode() : 0);
                }
            }

            public static bool operator ==(BaseHint left, BaseHint right)
            {
                // The static object.Equals handles the null cases first and then calls the
                // overridden Equals(object).
                return Equals(left, right);
            }

            public static bool operator !=(BaseHint left, BaseHint right)
            {
                return !Equals(left, right);
            }

            protected BaseHint()
            {
            }

            protected BaseHint(ExerciseSession session, int costPercentage_, string name_, string description_)
            {
                // Rounds the cost up. For example, 3 earnable stars at 25 percent gives ceil(0.75)
                // = 1, and at 75 percent ceil(2.25) = 3. With 0 earnable stars, every hint costs
                // 0.
                cost = (int)Math.Ceiling(session.starsThatCanBeEarned * costPercentage_ / 100d);
                // activation exercises do not use stars, so we need to set the hint cost explicitly
                if (session.isActivation)
                    cost = 0;
                name = name_;
                description = description_;
            }
        }

        /// <summary>
        /// Hint that plays the correct answer as audio, at the expensive cost level.
        /// </summary>
        public class WordLevelAudioHint : BaseHint
        {
            /// <summary>
            /// Text attached to the audio hint alongside the optional audio file.
            /// </summary>
            public readonly string textToSpeach;

            [UsedImplicitly]
            WordLevelAudioHint()
            {
            }

            public WordLevelAudioHint(ExerciseSession session, Oxford.AudioFile audioFile, string text) : base(session, EXPENSIVE_HINT_COST, Localization.Translate("Play audio"), Localization.Translate("Play audio of the correct answer")) {
                this.audioFile = audioFile;
                textToSpeach = text;
            }

            /// <summary>
            /// May be null, in which case only textToSpeach is available.
            /// </summary>
            [CanBeNull] public readonly Oxford.AudioFile audioFile;
        }

        /// <summary>
        /// Hint showing a picture of the answer, which costs nothing.
        /// </summary>
        public class PictureHint : BaseHint
        {
            public readonly string imageFileName;

            [UsedImplicitly]
            private PictureHint()
            {
            }

            public PictureHint(ExerciseSession session, string fileName) : base(session, FREE_HINT_COST, Localization.Translate("Picture"), Localization.Translate("Show a picture of the correct answer"))
            {
                this.imageFileName = fileName;
            }
        }

        /// <summary>
        /// Hint revealing the first character of the correct answer, at the cheap cost level.
        /// </summary>
        public class FirstLetterHint : BaseHint
        {
            public readonly string firstLetters;

            [UsedImplicitly]
            internal FirstLetterHint()
            {
            }

            FirstLetterHint(ExerciseSession session) : base(session, CHEAP_HINT_COST, Localization.Translate("First letter"),
                                                            Localization.Translate("Show the first letter of the correct answer"))
            {
                // Substring(0, 1) needs a non-empty correct answer; an empty answer throws
                // ArgumentOutOfRangeException.
                this.firstLetters = session.exercise.correctAnswer.value.Substring(0, 1);
            }

            /// <summary>
            /// Never returns null, unlike the Create methods of several other hints.
            /// </summary>
            public static BaseHint Create(ExerciseSession session)
            {
                    return new FirstLetterHint(session);
            }
        }

        /// <summary>
        /// Hint that passes the whole correct answer so its letters can be highlighted on the
        /// keyboard, at the medium cost level.
        /// </summary>
        public class HighlightLettersHint : BaseHint
        {
            public readonly string letters;

            [UsedImplicitly]
            private HighlightLettersHint()
            {
            }

            HighlightLettersHint(ExerciseSession session)
                : base(session, MEDIUM_HINT_COST, Localization.Translate("Jumbled letters"), Localization.Translate("Highlight the letters that make up the correct answer on the keyboard"))
            {
                letters = session.exercise.correctAnswer.value;
            }

            public static BaseHint Create(ExerciseSession session)
            {
                return new HighlightLettersHint(session);
            }
        }

        /// <summary>
        /// Hint carrying the dictionary definition phrase, which costs nothing.
        /// </summary>
        public class DefinitionHint : BaseHint
        {
            public readonly Phrase definition;

            [UsedImplicitly]
            internal DefinitionHint()
            {
            }

            public DefinitionHint(ExerciseSession session, Phrase definition) : base(session, FREE_HINT_COST, Localization.Translate("Definition"),
                Localization.Translate("Show the dictionary definition of the correct answer"))
            {
                this.definition = definition;
            }
        }

        /// <summary>
        /// Free hint holding translations of the gap word's sense for one language.
        /// </summary>
        public class TranslationHint : BaseHint
        {
            public readonly Dictionary<Language, List<TranslationString>> translations;

            [UsedImplicitly]
            private TranslationHint()
            {
            }

            /// <summary>
            /// Requires a non-empty translation list and stores it in a one-entry dictionary keyed
            /// by the language it came from.
            /// </summary>
            TranslationHint(ExerciseSession session, Language language, List<TranslationString> translations)
                : base(session, FREE_HINT_COST, Localization.Translate("Translation"), Localization.Translate("Show a translation of the word in your language"))
            {
                AlpDebug.Verify(translations != null && translations.Count > 0);
                this.translations = new Dictionary<Language, List<TranslationString>>
                {
                    { language, translations }
                };
            }

            public static BaseHint Create(ExerciseSession session)
            {
                // Exercises without a sense get no translation hint. This includes automated gap
                // sentences, whose gapWordSense is null.
                if (session.exercise.gapWordSense == null)
                    return null;

                var mobileSense = session.exercise.gapWordSense;

                IEnumerable<Language> langs;
                // For a non-Oxford dictionary, the candidate languages are the user's languages
                // followed by the native one, all reversed. For user languages [French, Spanish]
                // and native German, the order is German, Spanish, French.
                if(!mobileSense.dictionary.IsOxford())
                    langs = session.exerciseSessionCreationInfo.userLanguages.Select(n => n).Concat(new List<Language>{session.nativeLanguage}).Reverse();
                else
                {
                    // Oxford dictionaries try only the native language.
                    langs = new List<Language> { session.nativeLanguage };
                }

                
                
                // Returns a hint for the first language that has translations, and null when none
                // does.
                foreach (var language in langs)
                {
                    switch (language)
                    {
                        case Language.ENGLISH:
                        // English and OTHER never yield a translation hint.
                        case Language.OTHER:
                            break;
                        default:

                            var translations = mobileSense.GetTranslationsExceptExtraServices(language).ToList();
                            if (translations.Any()) {
                                return new TranslationHint(session, language, translations);
                            }
                            break;
                    }
                }


                return null;
            }
        }

        public class ExternalTranslationHint : BaseHint
        {
            private readonly Word correctAnswer;
            private readonly Language language;

            /// <summary>
            /// One cache is shared by all instances. It is keyed by the answer text joined to the
            /// language name, so "run" with SPANISH gives the key "runSPANISH".
            /// </summary>
            static readonly AsyncCache<string, TextTranslationResult> translationCache = new AsyncCache<string, TextTranslationResult>();
            public async Task<TextTranslationResult> GetTranslations()
            {
                // Requests an English-to-target translation from IDictionaryService through the
                // cache, so repeated requests for the same key go through one cache entry.
                return await (translationCache.GetAsync(correctAnswer.value + language, async () => await IDictionaryService.instance.TranslateText(correctAnswer.value, Language.ENGLISH, language))).ConfigureAwait(false);
            }

            [UsedImplicitly]
            private ExternalTranslationHint()
            {
            }

            ExternalTranslationHint(ExerciseSession session, Word correctAnswer, Language language) : base(session, FREE_HINT_COST,
                                                                                                            Localization.Translate("External Translation"),
                                                                                                            Localization.Translate("Show a external translation of the word in your language")) {
                this.correctAnswer = correctAnswer;
                this.language = language;
            }

            /// <summary>
            /// Returns null when the branding turns external search off, or when the native
            /// language is English or OTHER. Regional variants map to a base language: Brazilian to
            /// Portuguese, and Mexican or Latin American Spanish to Spanish.
            /// </summary>
            public static BaseHint Create(ExerciseSession session)
            {
                if (!session.publisherBranding.config.mobile.googleTranslateSearchEnabled) {
                    return null;
                }
                var lang = session.nativeLanguage;
                if (lang == Language.OTHER || lang == Language.ENGLISH) {
                    return null;
                }

                if (lang == Language.BRAZILIAN)
                {
                    lang = Language.PORTUGUESE;
                }

                if (lang == Language.MEXICAN || lang == Language.LATIN_AMERICAN_SPANISH)
                {
                    lang = Language.SPANISH;
                }
                return new ExternalTranslationHint(session, session.exercise.correctAnswer.word, lang);
            }
        }

        /// <summary>
        /// Hint that lets the user pick the answer from four plain-string options, at the medium
        /// cost level.
        /// </summary>
        public class MultipleChoiceHint : BaseHint
        {
            public readonly IList<string> options;

            [UsedImplicitly]
            private MultipleChoiceHint()
            {
            }

            MultipleChoiceHint(ExerciseSession session, IList<Word> options) : base(session, MEDIUM_HINT_COST, Localization.Translate("Four options"),
                                                                                    Localization.Translate("Choose the correct answer from four options"))
            {
                // Option words are stored as their string values; the constructor checks that
                // exactly four were given.
                this.options = options.Select(w => w.value).ToList();
                AlpDebug.Verify(options.Count == 4);
            }

            /// <summary>
            /// Option lists are cached per exercise, with keys compared by Exercise equality.
            /// </summary>
            private static readonly AsyncCache<Exercise, List<Word>> multipleChoiceCache = new AsyncCache<Exercise, List<Word>>();

            public static async Task<MultipleChoiceHint> Create(ExerciseSession session)
            {
                var options = await GetMultipleChoiceOptions(session).ConfigureAwait(false);

                // Fewer than four options means no hint is offered.
                if (options.Count < 4)
                    return null;

                return new MultipleChoiceHint(session, options);
            }

            /// <summary>
            /// Appends the words from wordsToAdd that the list does not already contain.
            /// </summary>
            static void AddIfNotPresent(List<Word> list, IEnumerable<Word> wordsToAdd)
            {
                list.AddRange(wordsToAdd.Where(w => !list.Contains(w)));
            }
            /// <summary>
            /// The options for one exercise come from a single cached task, so repeated hint
            /// creation for that exercise reuses the same task.
            /// </summary>
            internal static Task<List<Word>> GetMultipleChoiceOptions(ExerciseSession session) {
                var exercise = session.exercise;
                return multipleChoiceCache.GetAsync(exercise, () =>
                    Common.Platform.StartTask(typeof(MultipleChoiceHint), () => new List<Word>()));
            }
        }

        public class GiveUpHint : BaseHint
        {
            [UsedImplicitly]
            private GiveUpHint()
            {
            }

            /// <summary>
            /// Holds the plain text of the correct answer, set once in the constructor.
            /// </summary>
            public string correctAnswer { get; private set; }

            /// <summary>
            /// A cost of 100 percent takes every star the session can still earn.
            /// </summary>
            GiveUpHint(ExerciseSession session) : base(session, 100, Localization.Translate("Give up"),
                                                       Localization.Translate("Show the correct answer"))
            {
                correctAnswer = session.exercise.correctAnswer.word.value;
            }

            public static BaseHint Create(ExerciseSession session)
            {
                // Offered for sense-card exercises, or when the branding enables the give-up hint
                // in gap exercises; otherwise null.
                if (session.exercise is SenseCardExercise || session.publisherBranding.config.practiceWorkflow.showEyeGiveUpHintInGapExercise) {
                    return new GiveUpHint(session);
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Spelling helpers: phonetic comparison, edit distance and candidate corrections checked
        /// against the dictionary.
        /// </summary>
        public static class SpellChecker
        {
            /// <summary>
            /// Case-insensitive, because Soundex converts its input to upper case first.
            /// </summary>
            public static bool SoundsSimilar(string s1, string s2)
            {
                return Soundex(s1) == Soundex(s2);
            }

            /// <summary>
            /// Builds a four-character code. The first letter is kept, then a code character is
            /// looked up in a 26-entry table for each later letter. Codes of '0' and repeats of the
            /// previous code add nothing, '#' letters are skipped without updating the previous
            /// code, and non-letters are ignored. The result is padded with '0', so an empty or
            /// letter-free string gives "0000".
            /// </summary>
            static string Soundex(string word)
            {
                string soundex = "";
                char lastCharACode = '?';
                word = word.ToUpper();
                foreach (var c in word)
                {
                    // Once four characters exist, the loop still runs but adds nothing more.
                    if (c < 'A' || c > 'Z' || soundex.Length >= 4)
                        continue;
                    // The range check above keeps the index c - 'A' within 0 to 25.
                    var charACode = "0123012#02245501262301#202"[c - 'A'];
                    if (soundex.Length == 0)
                        soundex += c;
                    else if (charACode == '#')
                        continue;
                    else if (charACode != '0' && charACode != lastCharACode)
                        soundex += charACode;
                    // A '0' code still becomes the previous code, so the same code appearing again
                    // after such a letter is added a second time.
                    lastCharACode = charACode;
                }
                return soundex.PadRight(4, '0');
            }

            /// <summary>
            /// Levenshtein distance with unit cost for each insert, delete or substitution,
            /// comparing characters case-sensitively. For example, "kitten" against "sitting" gives
            /// 3.
            /// </summary>
            public static int EditDistance(string first, string second)
            {
                int firstLength = first.Length;
                int secondLength = second.Length;

                // An empty string is as far from the other as the other's length.
                if (firstLength == 0) return secondLength;
                if (secondLength == 0) return firstLength;

                // We don't want to use a massive two dimensional array to store the values for each character.
                // Since we only really care about the distances between partial comparisons, we can use two 
                // arrays here and just switch them out each time: One to hold the current row and one for the previous row.
                int prime = 0;
                int nonPrime = 1;
                int[][] editDistances = new int[][] { new int[secondLength + 1], new int[secondLength + 1] };

                // The first row holds the distances from the empty prefix of first: j insertions
                // for j characters.
                for (int j = 0; j <= secondLength; j++)
                {
                    editDistances[prime][j] = j;
                }

                for (int i = 1; i <= firstLength; i++)
                {
                    // Turning i characters into the empty prefix takes i deletions.
                    editDistances[nonPrime][0] = i;
                    for (int j = 1; j <= secondLength; j++)
                    {
                        // Adds a deletion, an insertion, or a substitution that is free when the
                        // two characters match, and keeps the cheapest.
                        int firstChange = editDistances[prime][j] + 1;
                        int secondChange = editDistances[nonPrime][j - 1] + 1;
                        int thirdChange = editDistances[prime][j - 1]
                                          + (first[i - 1].Equals(second[j - 1]) ? 0 : 1);

                        editDistances[nonPrime][j] = Math.Min(firstChange, Math.Min(secondChange, thirdChange));
                    }

                    // Swap the numbers around so we don't have to reallocate
                    if (prime == 0)
                    {
                        // nonPrime becomes 0 and prime becomes 1, so the row just written becomes
                        // the previous row for the next i.
                        nonPrime = prime;
                        prime = 1;
                    }
                    else
                    {
                        prime = 0;
                        nonPrime = 1;
                    }
                }

                // After the final swap, prime points at the last row, and its last cell is the
                // full distance.
                return editDistances[prime][secondLength];
            }

            [CanBeNull]
            public static Word SuggestWord(Word word)
            {
                // Returns the word itself when it is already known, and null when no candidate is
                // known. Since the sequence is lazy, only as many candidates are built as needed.
                return AllWordSuggestions(word).FirstOrDefault();
            }

            /// <summary>
            /// Yields the word itself if known, then every known candidate from the capitalization
            /// edits and the single-letter edits. A word of n letters gives about 55n + 1
            /// candidates, 166 for "cat", and each is checked against the dictionary.
            /// </summary>
            public static IEnumerable<Word> AllWordSuggestions(Word word_, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
            {
                int permutationCount = 0;
                if (IsKnownWord(word_))
                    yield return word_;

                var word = word_.value;

                foreach (String permutation in CapitalizationEdits(word).Concat(CombinationEdits(word)))
                {
                    permutationCount++;
                    // Cancellation is checked before each candidate and ends the sequence without
                    // reaching the log call.
                    if (cancel.IsCancellationRequested)
                        yield break;
                    // The candidate strings are passed and yielded where a Word is expected,
                    // through an implicit conversion.
                    if (IsKnownWord(permutation))
                        yield return permutation;
                }

                // Runs only when the caller enumerates to the end, so stopping early, as
                // SuggestWord does, skips this log.
                Logger.Info("There where {0} permutations for the word {1}", permutationCount, word_);
            }

            static bool IsKnownWord(Word wordValue)
            {
                return MobileWordForm.IsDictionary(wordValue);
            }

            /// <summary>
            /// Yields the lower-case form, the upper-case form, then each single letter upper-cased
            /// with the rest unchanged. For "cat", that is cat, CAT, Cat, cAt, caT.
            /// </summary>
            static IEnumerable<String> CapitalizationEdits(String word)
            {
                if (String.IsNullOrEmpty(word))
                    yield break;

                yield return word.ToLower();
                yield return word.ToUpper();

                for (int i = 0; i < word.Length; i++)
                    yield return String.Format("{0}{1}{2}",
                                               i == 0 ? "" : word.Substring(0, i),
                                               Char.ToUpper(word[i]),
                                               word.Substring(i + 1));
            }

            /// <summary>
            /// Split points run from n-1 down to 0, so "cat" splits into ("ca","t"), ("c","at") and
            /// ("","cat"). The tail is never empty.
            /// </summary>
            static IEnumerable<String> CombinationEdits(String word)
            {
                // Split word into all possible combinations of first..n, n..tail 
                var wordParts = Enumerable
                    .Range(0, word.Length)
                    .Reverse()
                    .Select(i => new Tuple<String, String>(word.Substring(0, i), word.Substring(i)))
                    .ToList();

                // Each split yields a deletion of the tail's first letter, a swap of its first two
                // letters, 26 replacements of that letter, and 26 insertions in front of the tail.
                foreach (var parts in wordParts)
                {
                    var first = parts.Item1;
                    var tail = parts.Item2;
                    // deletes
                    if (!String.IsNullOrEmpty(tail))
                        yield return first + tail.Substring(1);

                    // transpositions (reverse 2 letters)
                    if (tail.Length > 1)
                        yield return first + tail[1] + tail[0] + tail.Substring(2);

                    // alterations (each character in alphabet)
                    if (!String.IsNullOrEmpty(tail))
                        for (var c = 'a'; c <= 'z'; c++)
                            yield return first + c + tail.Substring(1);

                    // Each insertion places a letter a to z right before the tail.
                    for (var c = 'a'; c <= 'z'; c++)
                        yield return first + c + tail;
                }
            }
        }

        /// <summary>
        /// State of one exercise attempt: the exercise, its UI type, the creation info, the
        /// available and used hints, stars, attempts and the last answer. Most derived properties
        /// read through to exerciseSessionCreationInfo.
        /// </summary>
        public class ExerciseSession
        {
            public readonly string sessionId;
            public readonly ExerciseSessionCreationInfo exerciseSessionCreationInfo;
            public readonly UiExerciseType exerciseType;
            public readonly Exercise exercise;
            /// <summary>
            /// Public and mutable. The constructor leaves it null, so it must be set before
            /// unusedHints or the hint defaults are used.
            /// </summary>
            public List<BaseHint> availableHints;
            /// <summary>
            /// Filled and grey stars together decide starsThatCanBeEarned and the session result.
            /// </summary>
            public int filledStars;
            public int greyStars;

            public int attemptCount;
            public AnswerSourceName lastAnswerSource;
            [Transient] public bool isLastUserAnswerCorrect;

            /// <summary>
            /// Internal JSON payload kept with the session for server-side use.
            /// </summary>
            internal string serverDataJson;
            [Transient]
            public OnSerializingDelegate OnSerializing;

            public LearningItemId learningItemId => exerciseSessionCreationInfo.learningItemProgress.learningItemId;
            public LearningItemProgressData learningItemProgress => exerciseSessionCreationInfo.learningItemProgress;
            public UserId userId => exerciseSessionCreationInfo.userId;
            public Language nativeLanguage => exerciseSessionCreationInfo.nativeLanguage;
            public Common.Platform.PlatformType platformType => exerciseSessionCreationInfo.platformType;
            public PublisherBranding publisherBranding => exerciseSessionCreationInfo.publisherBranding;
            public UserProfileData.RegistrationData userData => exerciseSessionCreationInfo.userData;
            public Oxford.AudioGeoInfo audioProfileLanguage => exerciseSessionCreationInfo.audioProfileLanguage;
            public CulturalRegions userCulturalRegion => exerciseSessionCreationInfo.userCulturalRegion;

            /// <summary>
            /// The session counts as known only when every star is filled and the last answer was
            /// correct. Any missing star gives USER_DIDNT_KNOW_LEARNING_ITEM.
            /// </summary>
            public ExerciseSessionResult exerciseSessionResult {
                get {
                    if (filledStars == FeedbackApiResult.MAXIMUM_STARS && isLastUserAnswerCorrect)
                        return ExerciseSessionResult.USER_KNEW_LEARNING_ITEM;
                    else
                        return ExerciseSessionResult.USER_DIDNT_KNOW_LEARNING_ITEM;
                }
            }
            [CanBeNull]
            public MobileSense gapWordSense => exercise.gapWordSense;
            [OnSerializing]
            internal void OnSerializingMethod(StreamingContext context)
            {
                // Lets the owner run a hook just before serialization; nothing runs when no hook
                // is set.
                OnSerializing?.Invoke();
            }

            [OnSerializedAttribute]
            [UsedImplicitly]
            private void OnDeserialized(StreamingContext ignored)
            {
                // Clears the lazy cached values when this serialization callback runs.
                cache.Reset();
            }

            #region UsedHints

            /// <summary>
            /// Available hints minus the used ones, compared by BaseHint equality on name and
            /// description, with give-up always left out. Except also drops duplicates within
            /// availableHints.
            /// </summary>
            public IEnumerable<BaseHint> unusedHints => availableHints.Except(usedHints).Where(h => !(h is GiveUpHint));

            #endregion UsedHints

            #region PointKnowledgeAchieved

            /// <summary>
            /// Awards half the filled stars, rounded half up: 3 stars give 2 points, 4 give 2, 5
            /// give 3, and 0 gives 0. The result is never below 0.
            /// </summary>
            public ExperiencePoints experiencePointsFromFilledStars =>
                new ExperiencePoints((int) Math.Max(filledStars / 2.0 + 0.5, 0));

            #endregion

            #region CostToEyeHint

            /// <summary>
            /// Stars still at stake: the maximum minus filled minus grey. BaseHint derives its
            /// costs from this, so hints get cheaper as stars are filled or greyed.
            /// </summary>
            public int starsThatCanBeEarned => (FeedbackApiResult.MAXIMUM_STARS - filledStars) - greyStars;

            #endregion

            [CanBeNull]
            public string subjectName => exerciseSessionCreationInfo.subjectName;

            [CanBeNull]
            public string unitName => exerciseSessionCreationInfo.unitName;

            #region IntelligentHints

            public IntelligentHintCounts intelligentHintCounts = new IntelligentHintCounts();

            /// <summary>
            /// One submitted answer together with the hints used up to that point.
            /// </summary>
            public class AnswerAttempt
            {
                public readonly List<BaseHint> usedHints;
                public readonly Word studentAnswer;
                public readonly AnswerSourceName answerSource;

                public AnswerAttempt(Word studentAnswer, List<BaseHint> usedHints)
                {
                    this.studentAnswer = studentAnswer;
                    this.usedHints = usedHints;
                    // This constructor always leaves answerSource null.
                    answerSource = null;
                }
            }

            public readonly List<AnswerAttempt> userAnswers = new List<AnswerAttempt>();
            /// <summary>
            /// A hash set keyed by BaseHint equality, so two hints with the same name and
            /// description count as one.
            /// </summary>
            public readonly HashSet<BaseHint> usedHints = new HashSet<BaseHint>();
            public List<BaseHint> defaultHint = new List<BaseHint>();

            /// <summary>
            /// Lazy per-session cache, reset by the serialization callback above.
            /// </summary>
            [Transient]
            public readonly AlpLazy cache = new AlpLazy();

            /// <summary>
            /// Named string ids for where an answer came from, such as voice recording or keyboard.
            /// </summary>
            public class AnswerSourceName : Common.StringHungarianBase<AnswerSourceName>
            {
                public static AnswerSourceName VOICE_RECORDING = new AnswerSourceName("voice_recording");
                public static AnswerSourceName KEYBOARD = new AnswerSourceName("keyboard");

                public AnswerSourceName(string id) : base(id)
                {
                }
            }

            #endregion

            /// <summary>
            /// Constructor for serializers; the readonly fields stay at their defaults.
            /// </summary>
            [UsedImplicitly]
            ExerciseSession()
            {
            }
            /// <summary>
            /// True while the learning item is not yet activated for the session's branding;
            /// BaseHint sets every hint's cost to 0 in that case.
            /// </summary>
            internal bool isActivation => !exerciseSessionCreationInfo.learningItemProgress.IsActivated(exerciseSessionCreationInfo.publisherBranding);

            public ExerciseSession(Exercise exercise_,
                                   UiExerciseType exerciseType_,
                                   ExerciseSessionCreationInfo exerciseSessionCreationInfo_)
            {
                exercise = exercise_;
                // Every session gets its own GUID, separate from the practice session id held in
                // the creation info.
                sessionId = Guid.NewGuid().ToString();
                exerciseSessionCreationInfo = exerciseSessionCreationInfo_;
                exerciseType = exerciseType_;
                lastAnswerSource = null;
            }

            public bool isFlashCardExercise => exercise is SenseCardExercise;
            public bool isGapSentenceExercise => exercise is GapSentenceExercise;

            public delegate void OnSerializingDelegate();
            public void SetUserData(UserProfileData.RegistrationData newUserData)
            {
                // Changes the shared creation info object, so every session holding it sees the
                // new registration data, and with it the new native language, branding and
                // cultural region.
                exerciseSessionCreationInfo.userData = newUserData;
            }

            public bool IsCorrectAnswerIgnoreCase(int activationInputIndex)
            {
                // Delegates to the exercise, so GapSentenceExercise's phrase indices are honoured
                // here.
                return exercise.IsCorrectAnswerIgnoreCase(activationInputIndex);
            }

            public string GetTextForGiveupHint()
            {
                // Returns the gap word's text only, even when the exercise targets a multi-word
                // phrase.
                return exercise.correctAnswer.value;
            }
        }

        #endregion
    }
}
