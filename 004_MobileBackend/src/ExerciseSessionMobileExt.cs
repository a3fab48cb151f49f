/*
 * Builds the data needed to start an exercise session, and handles the client's side of answers,
 * hints and feedback reports. CreateCreationInfo loads a learning item's stored progress and
 * passes it to Create, which merges it with the user profile and the first active unit's subject
 * details. The server returns a hint type for each answer, which sets the session's correctness
 * flag and hint tallies before the client-only badge logic runs. Using a hint adds grey stars,
 * capped at the stars not yet filled.
 */
using System.Linq;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.Configuration.PublisherBrandingConfiguration;
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using SolvoVia.Content;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.Nlp;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using MobileBackend.UserData;

namespace MobileBackend
{
    /// <summary>
    /// Client-specific extension to ExerciseSession core class
    /// </summary>
    public static class ExerciseSessionMobileExt
    {
        public static async Task<ExerciseSessionCreationInfo> CreateCreationInfo(string practiceSessionid, LearningItemId learningItemId)
        {
            LearningItemProgress learningItemProgress = await LearningItemProgress.Retrieve(learningItemId).ConfigureAwait(false);
            return await Create(practiceSessionid, learningItemProgress).ConfigureAwait(false);
        }

        public static async Task<ExerciseSessionCreationInfo> Create(
            string practiceSessionid,
            LearningItemProgress learningItemProgress)
        {
            var userProfile = UserProfile.Retrieve();
            var registrationData = userProfile.registrationData;
            var defaultHint = userProfile.defaultHint;
            var audioProfileLanguage = userProfile.audioProfileLanguage;

            // With no active units, firstUnit is null, so the content id and both titles pass as
            // null and the CEFR levels fall back to an empty array.
            var firstUnit = learningItemProgress.learningItemId.GetActiveUnits().FirstOrDefault();
            CefrLevel[] subjectCefrLevels = firstUnit?.subject.content.subjectCefrLevels ?? new CefrLevel[0];

            var featuresAvailable = userProfile.GetAllAvailableFeatures().Select(f => f.id).ToList();

            return new ExerciseSessionCreationInfo(
                practiceSessionid,
                learningItemProgress,
                registrationData,
                defaultHint,
                audioProfileLanguage,
                userProfile.GetEnglishDialect(),
                firstUnit?.subject.content.id,
                firstUnit?.subject.title,
                firstUnit?.title,
                subjectCefrLevels,
                featuresAvailable,
                userProfile.GetSelectedLanguages());
        }

        public static Task SubmitFeedbackReportAsync(this ExerciseSession session, string generalMessage, string userMessage, FeedbackApiResult feedbackResult)
        {
            // Flags a report made before any attempt, but still sends it.
            AlpDebug.Verify(session.attemptCount > 0, null);
            return IJallatiaServer.instance.SendUserReport(generalMessage, userMessage, session, feedbackResult);
        }

        public static async Task<FeedbackApiResult> SubmitAnswerAsync(this ExerciseSession session, Word studentAnswer, ExerciseSession.AnswerSourceName answerSource = null)
        {
            // Stored before the await, so the session already holds this answer's source while
            // SubmitAnswer runs; the default null records no source.
            session.lastAnswerSource = answerSource;
            FeedbackApiResult result = await IJallatiaServer.instance.SubmitAnswer(session, studentAnswer).ConfigureAwait(false);
            ApplySubmitAnswerResult(session, result);
            return result;
        }

        private static void ApplySubmitAnswerResult(this ExerciseSession session, FeedbackApiResult result)
        {
            bool isAnswerCorrect = result.intelligentHint.type == SolvoVia.FeedbackApi.IntelligentHints.IntelligentHintType.CORRECT_ANSWER;

            session.isLastUserAnswerCorrect = isAnswerCorrect;
            // Every answer adds one count for its hint type, whether or not it was correct.
            session.intelligentHintCounts = session.intelligentHintCounts + new IntelligentHintCounts(result.intelligentHint.type);

            // On the server only correctness and hint counts change; badge tracking runs on
            // clients alone.
            if (Platform.isServer)
                return;

            if (!session.isActivation)
            {
                // True only on attempt 1 with filled stars still at the maximum and a correct
                // answer.
                bool isCorrectFirstAttempt = session.attemptCount == 1 && session.filledStars == FeedbackApiResult.MAXIMUM_STARS && session.isLastUserAnswerCorrect;
                UserData.Gamification.SniperBadge.OnUserAnswer(isCorrectFirstAttempt);
            }
        }

        public static void UseHint(this ExerciseSession session, BaseHint hint)
        {
            // A hint already used costs nothing again.
            if (session.usedHints.Contains(hint))
                return;

            // Example: if the maximum were 3, with 2 filled, 0 grey and cost 2, grey becomes
            // min(2, 1) = 1.
            session.greyStars = System.Math.Min(session.greyStars + hint.cost, FeedbackApiResult.MAXIMUM_STARS - session.filledStars);
            session.usedHints.Add(hint);
        }
    }
}
