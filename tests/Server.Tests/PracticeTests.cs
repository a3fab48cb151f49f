/*
 * Checks the server's practice through IJallatiaServer.instance once the test server is up. Item
 * turns a raw sense id from the Essential dictionary into a learning item id. Exercise asks for
 * one exercise session for that item at a given phase, built from a dummy creation info with the
 * local profile's user id and registration data. The grading tests submit several answers to one
 * session object, whose attempt, grey-star and filled-star counts build up across the calls, so
 * the order of submissions matters.
 */
using System.Linq;
using System.Threading.Tasks;
using MobileBackend;
using MobileBackend.UserData;
using SolvoVia;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.FeedbackApi.IntelligentHints;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using Xunit;
using static SolvoVia.CoreFeedbackApi;
using static SolvoVia.Dictionaries;

namespace Server.Tests
{
    /// <summary>
    /// The server's practice: which items a session takes, which exercise a phase gets, and how
    /// answers are graded, through the app's client.
    /// </summary>
    public class PracticeTests
    {
        /// <summary>
        /// For example "apple_n1" becomes the learning item id of that sense in the Essential
        /// dictionary.
        /// </summary>
        private static LearningItemId Item(string rawSenseId) => new MobileSenseId(DictionaryName.Essential, rawSenseId).ToLearningItemId();

        private static async Task<ExerciseSession> Exercise(string rawSenseId, int phase)
        {
            await TestServer.Started();
            var profile = UserProfile.Retrieve();
            // The phase picks the exercise type; the theory below lists each phase's type.
            return await IJallatiaServer.instance.CreateExerciseSessionNew(ExerciseSessionCreationInfo.CreateDummy(
                profile.registrationData.userId, Item(rawSenseId), TestServer.branding, phase: phase, registrationData: profile.registrationData));
        }

        [Fact]
        public async Task PracticeSession_TakesTheDueCardsWithinTheLimit_AndAWholeUnit()
        {
            await TestServer.Started();
            var profile = UserProfile.Retrieve();
            // Six due items, each given dummy progress at phase 2.
            var due = new[] {"apple_n1", "bed_n1", "book_n1", "bread_n1", "bus_n1", "busy_a1"}.Select(i => LearningItemProgressData.CreateDummyProgress(Item(i), 2)).ToArray();
            var limit = profile.maxCardsInPracticeSession;

            // With the flag false and apple_n1 in the third argument, the session is cut to the
            // profile's limit and must not start with apple_n1; with the flag true and no such
            // items, it must hold every due item.
            var cards = await IJallatiaServer.instance.CreatePracticeSession(new PracticeSessionCreationInfo(profile, false, new[] {Item("apple_n1")}, due));
            var unit = await IJallatiaServer.instance.CreatePracticeSession(new PracticeSessionCreationInfo(profile, true, new LearningItemId[0], due));

            // For example, a limit of 4 gives 4 cards, and a limit of 10 gives all 6.
            Assert.Equal(System.Math.Min(limit, due.Length), cards.Length);
            Assert.NotEqual(Item("apple_n1"), cards[0].learningItemId);
            // Both lists are sorted by id value, so only the set of items is compared, not their
            // order.
            Assert.Equal(due.Select(d => d.learningItemId).OrderBy(i => i.value), unit.Select(d => d.learningItemId).OrderBy(i => i.value));
        }

        [Theory]
        [InlineData(0, UiExerciseType.SENSE_CARD_PRESENTATION)]
        [InlineData(1, UiExerciseType.PICTURE_MULTIPLE_CHOICE)]
        [InlineData(2, UiExerciseType.DRAG_AND_DROP)]
        [InlineData(3, UiExerciseType.TAP_THE_WORD)]
        [InlineData(4, UiExerciseType.GAP_EXERCISE)]
        [InlineData(5, UiExerciseType.SENSE_CARD_NORMAL)]
        public async Task Exercise_IsTheOneThePhaseCallsFor_WithTheWordAsItsAnswer(int phase, UiExerciseType type)
        {
            // Each phase from 0 to 5 must still use "apple" as the answer and offer a definition
            // hint.
            var session = await Exercise("apple_n1", phase);

            Assert.Equal(type, session.exerciseType);
            Assert.Equal("apple", session.exercise.correctAnswer.value);
            Assert.Contains(session.availableHints, h => h is DefinitionHint);
        }

        [Fact]
        public async Task Answers_AreGradedRightIgnoringCase_WrongOrSpellingSlip_GreyingStars()
        {
            var session = await Exercise("apple_n1", 5);

            // Three answers go to the same session in turn; greyStars is read right after the
            // wrong one, before the slip changes it.
            var wrong = await IJallatiaServer.instance.SubmitAnswer(session, "pear");
            var greyAfterWrong = session.greyStars;
            var slip = await IJallatiaServer.instance.SubmitAnswer(session, "aple");
            // "Apple" counts as right, so grading ignores case.
            var right = await IJallatiaServer.instance.SubmitAnswer(session, "Apple");

            Assert.Equal(IntelligentHintType.SEMANTIC, wrong.intelligentHint.type);
            Assert.Equal(FeedbackApiResult.AvailableUserActions.RETRY, wrong.availableUserActions);
            Assert.Equal(7, greyAfterWrong);
            Assert.Equal(IntelligentHintType.SPELLING, slip.intelligentHint.type);
            Assert.True(right.intelligentHint.isCorrectAnswer);
            Assert.Equal(FeedbackApiResult.AvailableUserActions.PROCEED, right.availableUserActions);
            Assert.Equal(3, session.attemptCount);
            // The stars come to 14 in all: the wrong answer greys 7, and by the right answer 9 are
            // grey, leaving 14 - 9 = 5 filled.
            Assert.Equal(14 - session.greyStars, session.filledStars);
            Assert.Equal(5, session.filledStars);
        }

        [Fact]
        public async Task RightAtOnce_FillsAllStars_GivingUp_FillsNone()
        {
            // Two separate sessions for the same item, so one is answered at once and the other
            // only after giving up.
            var first = await Exercise("bread_n1", 5);
            var given = await Exercise("bread_n1", 5);

            var right = await first.SubmitAnswerAsync("bread");
            // Giving up is a hint used before the submission; the correct word then counts as
            // right but fills 0 stars and marks the item as not known.
            given.UseHint(given.availableHints.Single(h => h is GiveUpHint));
            var gaveUp = await given.SubmitAnswerAsync(given.exercise.correctAnswer.word);

            // Right on the first attempt fills all 14 stars and marks the item as known.
            Assert.Equal(14, first.filledStars);
            Assert.Equal(ExerciseSessionResult.USER_KNEW_LEARNING_ITEM, first.exerciseSessionResult);
            Assert.True(gaveUp.intelligentHint.isCorrectAnswer);
            Assert.Contains("'bread'", gaveUp.intelligentHint.feedbackMessage);
            Assert.Equal(0, given.filledStars);
            Assert.Equal(ExerciseSessionResult.USER_DIDNT_KNOW_LEARNING_ITEM, given.exerciseSessionResult);
        }
    }
}
