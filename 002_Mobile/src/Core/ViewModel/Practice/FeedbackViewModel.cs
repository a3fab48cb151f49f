/*
 * Presents the result of one exercise: star counts, points, whether the answer was correct, and
 * the hint. It forwards user actions to the exercise and practice sessions. The main constructor
 * takes both sessions and the feedback result and derives the star fields from the exercise
 * session. The continue methods hand the exercise session back to PracticeSession to record its
 * outcome.
 */
using System;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.FeedbackApi;
using MobileBackend;
using MobileBackend.Common;
using MobileBackend.ExerciseContent;
using SolvoVia.Common;
using MobileBackend.UserData;
using SolvoVia.UserData;
using MobileBackend.DictionaryApi;
using static MobileBackend.DictionaryApi.UiPattern;
using Mobile.Tools;
using System.Threading.Tasks;
using Mobile.Practice;
using static MobileBackend.MobileFeedbackApi;

namespace Mobile.Core.ViewModel.Practice
{
    public class FeedbackViewModel
    {
        public int FilledStarts;
        public int GrayStars;
        public int MaxStars;
        public float Points;
        public bool CanRemoveWord;

        public readonly SolvoVia.CoreFeedbackApi.ExerciseSession ExerciseSession;
        public UiSense CurrentExerciseSense { get; set; }
        private SolvoVia.FeedbackApiResult Feedback { get; set; }
        public PracticeSession PracticeSession { get; private set; }

        /// <summary>
        /// The parameterless constructor leaves the sessions and the feedback null, so any member
        /// that reads them would fail on an instance built this way.
        /// </summary>
        public FeedbackViewModel()
        {
        }

        public FeedbackViewModel(
            SolvoVia.CoreFeedbackApi.ExerciseSession exerciseSession, 
            MobileBackend.MobileFeedbackApi.PracticeSession practiceSession,
            SolvoVia.FeedbackApiResult feedback,
            int starsUsedCount)
        {
            Feedback = feedback;
            PracticeSession = practiceSession;
            ExerciseSession = exerciseSession;
            
            FilledStarts = exerciseSession.filledStars;
            GrayStars = exerciseSession.greyStars;
            MaxStars = SolvoVia.FeedbackApiResult.MAXIMUM_STARS;
            // Each filled star is worth half a point. For example, 3 filled stars give 1.5 points.
            Points = exerciseSession.filledStars / 2f;
        }
     
        /// <summary>
        /// True only when the session result says the user did not know the learning item.
        /// </summary>
        public bool AskToProceedEnabled
        {
            get
            {
                return ExerciseSession.exerciseSessionResult == SolvoVia.ExerciseSessionResult.USER_DIDNT_KNOW_LEARNING_ITEM;
            }
        }

        public bool IsCorrectAnswer
        {
            get
            {
                return Feedback.intelligentHint.isCorrectAnswer;
            }
        }

        public async Task SendFeedback(string title, string userMessage)
        {
            await ExerciseSession.SubmitFeedbackReportAsync(title, userMessage, Feedback);
        }

        /// <summary>
        /// Each access builds a new IntelligentHintViewModel from the current feedback's hint.
        /// </summary>
        public IntelligentHintViewModel GetIntelligentHintViewModel => new IntelligentHintViewModel(Feedback.intelligentHint);

        public async Task ContinuePractice()
        {  
            // Applies the exercise session with its own recorded result.
            await PracticeSession.ApplyExerciseResult(ExerciseSession);
        }

        public async Task UserKnewLearningItem()
        {
            // Applies the same session but overrides its result with USER_KNEW_LEARNING_ITEM.
            await PracticeSession.ApplyExerciseResult(
                ExerciseSession, SolvoVia.ExerciseSessionResult.USER_KNEW_LEARNING_ITEM);
        }
    }
}
