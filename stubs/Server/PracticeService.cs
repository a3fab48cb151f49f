// The local replacement for the app's servers: the main server's practice (IJallatiaServer's
// CreatePracticeSession, CreateExerciseSessionNew and SubmitAnswerImpl), built from the request
// and the sample content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.ExerciseContent;
using SolvoVia.FeedbackApi.IntelligentHints;
using SolvoVia.Nlp;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using static SolvoVia.CoreFeedbackApi;
using static SolvoVia.Dictionaries;

namespace Server
{
    public partial class MainService
    {
        private const int MAXIMUM_STARS = FeedbackApiResult.MAXIMUM_STARS;
        private const int WRONG_ANSWER_COST = 50, SPELLING_SLIP_COST = 25;

        /// <summary>
        /// The items the app sent (a unit's items, or its due cards), those not among the last
        /// practised first; due cards within the profile's cards-per-session limit.
        /// </summary>
        public LearningItemProgressData[] CreatePracticeSession(PracticeSessionCreationInfo practiceSessionCreationInfo)
        {
            var info = practiceSessionCreationInfo ?? throw new Refusal(HttpStatusCode.BadRequest, "No practice session request.");
            var recent = new HashSet<LearningItemId>(info.lastPracticedItems ?? new LearningItemId[0]);
            var items = (info.dueItems ?? new LearningItemProgressData[0]).Where(i => i != null && !i.isRemoved && i.learningItemId != null)
                .OrderBy(i => recent.Contains(i.learningItemId));
            var limit = info.isUnitSpecificPractice || info.userProfile == null ? int.MaxValue : Math.Max(1, info.userProfile.maxCardsInPracticeSession);
            return items.Take(limit).ToArray();
        }

        /// <summary>
        /// The exercise the item's phase calls for: a new item is presented on a sense card, then
        /// it is chosen (picture or word multiple choice), put together (drag and drop), tapped in
        /// its example sentence, typed into the gap, and last typed from the card. A type whose
        /// content is missing (no example, too few other senses) falls to the typed sense card.
        /// </summary>
        public ExerciseSession CreateExerciseSessionNew(ExerciseSessionCreationInfo exerciseSessionCreationInfo)
        {
            var info = exerciseSessionCreationInfo;
            if (info == null || !info.IsValid())
                throw new Refusal(HttpStatusCode.BadRequest, "The exercise request is incomplete.");
            var id = info.learningItemProgress.learningItemId;
            var sense = SenseOf(id) ?? throw new Refusal(HttpStatusCode.NotFound, "The content has no sense " + id);
            var headword = sense.GetHeadwords(EnglishDialect.British).First();
            var others = OtherSenses(sense).ToList();
            var otherWords = ExtensionMethods.DistinctBy(others.Select(s => s.GetHeadwords(EnglishDialect.British).First()), h => h.value).ToList();
            var phase = info.learningItemProgress.phase;
            Exercise exercise = null;
            var type = UiExerciseType.SENSE_CARD_NORMAL;
            if (phase <= 0)
                type = UiExerciseType.SENSE_CARD_PRESENTATION;
            else if (phase == 1 && sense.hasImage && others.Count(s => s.hasImage) >= 3)
            {
                type = UiExerciseType.PICTURE_MULTIPLE_CHOICE;
                exercise = new PictureMultipleChoiceExercise(id, PictureMultipleChoiceExercise.TitledImage.Create(headword, PictureOf(sense)),
                    others.Where(s => s.hasImage).Select(s => PictureMultipleChoiceExercise.TitledImage.Create(s.GetHeadwords(EnglishDialect.British).First(), PictureOf(s))).ToArray(),
                    info.userData.culturalRegion != CulturalRegions.None);
            }
            else if (phase == 1 && otherWords.Count >= 3)
            {
                type = UiExerciseType.MULTIPLE_CHOICE;
                exercise = new MultipleChoiceExercise(id, headword, otherWords.Randomize().Take(3).ToArray());
            }
            else if (phase == 2)
            {
                type = UiExerciseType.DRAG_AND_DROP;
                exercise = new DragAndDropExercise(id, Snippets(headword.value), headword);
            }
            else if (phase == 3 || phase == 4)
            {
                exercise = GapSentence(sense, id, info.englishDialect);
                type = exercise == null ? type : phase == 3 ? UiExerciseType.TAP_THE_WORD : UiExerciseType.GAP_EXERCISE;
            }
            exercise = exercise ?? Construct<Exercise>(typeof(SenseCardExercise), id, 0, headword, sense.pos.FirstOrDefault() ?? Pos.UNKNOWN);

            var session = new ExerciseSession(exercise, type, info);
            session.availableHints = Hints(session, sense).Where(h => h != null).ToList();
            // The app takes tap the word for an activation, whose hints cost no stars (it plays the audio hint on the right word).
            if (type == UiExerciseType.TAP_THE_WORD)
                session.availableHints.ForEach(h => typeof(BaseHint).GetProperty(nameof(BaseHint.cost)).SetValue(h, 0));
            session.defaultHint = exercise.GetDefaultHints(type, info.userDefaultHint, session.availableHints).Where(h => h != null).ToList();
            return session;
        }

        /// <summary>
        /// Grades the answer against the correct one: the same word, or the same but for its
        /// letters' case, is right; one within the spelling checker's reach (an edit or two, or a
        /// word that sounds alike) is a spelling slip; anything else is wrong. A wrong answer greys
        /// half of the stars still to earn and a slip a quarter, and after it the first unused
        /// letter hint is offered. A right answer fills the stars not greyed (none after giving up)
        /// and ends the exercise.
        /// </summary>
        public FeedbackApiResponse SubmitAnswerImpl(ExerciseSession exerciseSession, Word studentAnswer)
        {
            var old = exerciseSession ?? throw new Refusal(HttpStatusCode.BadRequest, "No exercise session.");
            var session = Json.Deserialize<ExerciseSession>(Json.Serialize(old));
            var correct = session.exercise.correctAnswer.value;
            var answer = (studentAnswer?.value ?? "").Trim();
            var result = Construct<FeedbackApiResult>(typeof(FeedbackApiResult));
            var giveUp = session.usedHints.Any(h => h is GiveUpHint);
            var costHints = session.usedHints.Any(h => h.cost > 0);
            session.userAnswers.Add(new ExerciseSession.AnswerAttempt(answer, session.usedHints.ToList()));

            if (string.Equals(answer, correct, StringComparison.OrdinalIgnoreCase))
            {
                result.intelligentHint = IntelligentHint.CorrectAnswer(session.exercise.correctAnswer, session.attemptCount, costHints, giveUp);
                session.filledStars = giveUp ? 0 : Math.Max(0, MAXIMUM_STARS - session.greyStars);
                session.greyStars = MAXIMUM_STARS - session.filledStars;
                session.isLastUserAnswerCorrect = true;
                result.availableUserActions = FeedbackApiResult.AvailableUserActions.PROCEED;
            }
            else
            {
                var slip = answer != "" && (SpellChecker.EditDistance(answer.ToLowerInvariant(), correct.ToLowerInvariant()) <= (correct.Length > 5 ? 2 : 1)
                                            || SpellChecker.SoundsSimilar(answer.ToLowerInvariant(), correct.ToLowerInvariant()));
                var hint = session.availableHints.FirstOrDefault(h => (h is FirstLetterHint || h is HighlightLettersHint) && !session.usedHints.Contains(h));
                session.greyStars = Math.Min(MAXIMUM_STARS, session.greyStars + (int) Math.Ceiling(session.starsThatCanBeEarned * (slip ? SPELLING_SLIP_COST : WRONG_ANSWER_COST) / 100d));
                result.intelligentHint = slip
                    ? new IntelligentHint(IntelligentHintType.SPELLING, 0, $"Almost! Check the spelling of '{answer}'.", hint)
                    : new IntelligentHint(IntelligentHintType.SEMANTIC, 0, WrongAnswerFeedback(session, answer), hint);
                session.isLastUserAnswerCorrect = false;
                result.availableUserActions = FeedbackApiResult.AvailableUserActions.RETRY;
                result.highlightedWords = new List<Exercise.HighlightedWord> {new Exercise.HighlightedWord(session.exercise.gapWordIndex, Exercise.HighlightingColor.Red)};
            }
            session.attemptCount++;
            result.availableHints = session.availableHints;
            return new FeedbackApiResponse(old, session, result);
        }

        /// <summary>
        /// What each type says to a wrong answer.
        /// </summary>
        private static string WrongAnswerFeedback(ExerciseSession session, string answer)
        {
            switch (session.exerciseType)
            {
                case UiExerciseType.MULTIPLE_CHOICE:
                case UiExerciseType.MULTIPLE_CHOICE_AUDIO_PROMPT:
                case UiExerciseType.PICTURE_MULTIPLE_CHOICE:
                    return $"'{answer}' is not the word we are looking for. Try another option.";
                case UiExerciseType.DRAG_AND_DROP:
                    return "The pieces are not in the right order yet.";
                case UiExerciseType.TAP_THE_WORD:
                    return $"'{answer}' is not the word. Tap another one.";
                default:
                    return answer == "" ? "Type the word first." : $"'{answer}' is not the word we are looking for.";
            }
        }

        /// <summary>
        /// The hints each type offers: the letter hints and the choice from four options where the
        /// word is typed; the content's definition, translations into the user's languages and
        /// picture; the external translation and audio; give up on cards (and gaps where the
        /// branding allows it).
        /// </summary>
        private IEnumerable<BaseHint> Hints(ExerciseSession session, MobileSense sense)
        {
            var typed = session.exerciseType == UiExerciseType.GAP_EXERCISE || session.exerciseType == UiExerciseType.SENSE_CARD_NORMAL;
            if (typed)
            {
                yield return FirstLetterHint.Create(session);
                yield return HighlightLettersHint.Create(session);
                var options = OtherSenses(sense).Select(s => s.GetHeadwords(EnglishDialect.British).First().value).Distinct().Randomize().Take(3).ToList();
                if (options.Count == 3)
                    yield return Construct<BaseHint>(typeof(MultipleChoiceHint), session, options.Concat(new[] {session.exercise.correctAnswer.value}).Randomize().Select(o => new Word(o)).ToList<Word>());
            }
            if (!string.IsNullOrEmpty(sense.GetDefinition(EnglishDialect.British)))
                yield return new DefinitionHint(session, sense.GetDefinition(EnglishDialect.British));
            foreach (var language in new[] {session.nativeLanguage}.Concat(session.exerciseSessionCreationInfo.userLanguages ?? new List<Language>()).Distinct())
            {
                var translations = Translations(sense, language).ToList();
                if (language != Language.ENGLISH && language != Language.OTHER && translations.Any())
                {
                    yield return Construct<BaseHint>(typeof(TranslationHint), session, language, translations);
                    break;
                }
            }
            if (sense.hasImage && session.exerciseType != UiExerciseType.PICTURE_MULTIPLE_CHOICE)
                yield return new PictureHint(session, PictureOf(sense));
            if (session.nativeLanguage != Language.ENGLISH && session.nativeLanguage != Language.OTHER)
                yield return OrNull(() => ExternalTranslationHint.Create(session));
            if (sense.britishPhonetic != null)
                yield return new WordLevelAudioHint(session, new Oxford.AudioFile(sense.britishPhonetic.audioFileId), session.exercise.correctAnswer.value);
            if (session.exerciseType != UiExerciseType.SENSE_CARD_PRESENTATION)
                yield return session.exercise is SenseCardExercise ? GiveUpHint.Create(session) : OrNull(() => GiveUpHint.Create(session));
        }

        /// <summary>
        /// An example sentence holding the word or one of its forms, with the gap on it.
        /// </summary>
        private static Exercise GapSentence(MobileSense sense, LearningItemId id, EnglishDialect dialect)
        {
            var forms = new HashSet<string>(sense.GetHeadwords(EnglishDialect.British).Select(h => h.value)
                .Concat(sense.GetWordInflections(EnglishDialect.British) ?? new string[0]), StringComparer.OrdinalIgnoreCase);
            foreach (var example in sense.GetExamples(EnglishDialect.British) ?? new Phrase[0])
            {
                var words = Word.GetSentenceWords(example.value, false).ToArray();
                var gap = Array.FindIndex(words, w => forms.Contains(w.text));
                if (gap >= 0)
                    return Construct<Exercise>(typeof(GapSentenceExercise), words, gap, new PosTaggedWord(words[gap].text, sense.pos.FirstOrDefault() ?? Pos.UNKNOWN),
                        new Exercise.HighlightedWord[0], id, 0, SourceType.essential, dialect, null, new int[0]);
            }
            return null;
        }

        /// <summary>
        /// The word in pieces of two or three letters, in order (the app shuffles them).
        /// </summary>
        private static Snippet[] Snippets(string word)
        {
            if (word.Length <= 3)
                return new[] {new Snippet(word, SnippetType.FULL_WORD)};
            var pieces = new List<string>();
            for (var i = 0; i < word.Length; i += word.Length - i == 4 ? 2 : Math.Min(3, word.Length - i))
                pieces.Add(word.Substring(i, word.Length - i == 4 ? 2 : Math.Min(3, word.Length - i)));
            return pieces.Select((p, i) => new Snippet(p, i == 0 ? SnippetType.START : i == pieces.Count - 1 ? SnippetType.END : SnippetType.MIDDLE)).ToArray();
        }

        private MobileSense SenseOf(LearningItemId id)
        {
            var senseId = id?.senseId;
            var sense = senseId == null ? null : content.Sense(senseId.dictionary, senseId.rawSenseId);
            if (sense != null)
                typeof(MobileSense).GetProperty(nameof(MobileSense.id)).SetValue(sense, senseId);
            return sense;
        }

        /// <summary>
        /// The same dictionary's other senses with another headword, for distractors.
        /// </summary>
        private IEnumerable<MobileSense> OtherSenses(MobileSense sense)
        {
            var headwords = new HashSet<string>(sense.GetHeadwords(EnglishDialect.British).Select(h => h.value), StringComparer.OrdinalIgnoreCase);
            return content.Documents<MobileSense>(TextDb.DatabaseName.Create(sense.dictionary))
                .Select(r => SenseOf(new MobileSenseId(sense.dictionary, r.Key).ToLearningItemId()))
                .Where(s => s != null && !s.GetHeadwords(EnglishDialect.British).Any(h => headwords.Contains(h.value)));
        }

        private IEnumerable<TranslationString> Translations(MobileSense sense, Language language)
        {
            if (language == Language.ENGLISH || language == Language.OTHER)
                return Enumerable.Empty<TranslationString>();
            return content.Index<MobileTranslation>(TextDb.DatabaseName.Create(sense.dictionary, language), "MobileTranslation.SenseToTranslation_key")
                .Select(r => r.Key.Split('|')).Where(p => p.Length > 1 && p[0] == sense.id.rawSenseId).Select(p => new TranslationString(p[1]));
        }

        private static string PictureOf(MobileSense sense) => sense.id.rawSenseId + ".png";

        private static BaseHint OrNull(Func<BaseHint> create)
        {
            try
            {
                return create();
            }
            catch (Exception e)
            {
                Logger.Info("Hint left out: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The classes' constructors the core keeps to itself (its own server builds them).
        /// </summary>
        private static T Construct<T>(Type type, params object[] arguments)
        {
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(c => c.GetParameters().Length == arguments.Length && !(arguments.Length == 0 && c.GetParameters().Length > 0));
            return (T) constructor.Invoke(arguments);
        }
    }
}
