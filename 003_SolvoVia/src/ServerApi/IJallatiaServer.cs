/*
 * Defines the client-side contract for the exercise feedback server and the response it returns.
 * SubmitAnswer wraps the abstract SubmitAnswerImpl in a SubmitAnswerEvent scope. That call returns
 * a FeedbackApiResponse holding a JSON diff of the session plus the result. The diff is applied to
 * the caller's ExerciseSession in place, and only the result is returned. The current
 * implementation is read through a per-thread ThreadLocal, which must be assigned before instance
 * is used. Two small ProfilingEvent subclasses tag media and text database requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Nlp;
using SolvoVia.UserData;
using static SolvoVia.CoreFeedbackApi;
using EventModelException;
using JetBrains.Annotations;

namespace SolvoVia.ServerApi
{
    public class FeedbackApiResponse
    {
        /// <summary>
        /// Holds a diff, not a full session, so it only makes sense when applied to the same
        /// session state it was computed from.
        /// </summary>
        public readonly string updatedSession;
        public readonly FeedbackApiResult apiResult;

        [UsedImplicitly]
        private FeedbackApiResponse()
        {
        }

        public FeedbackApiResponse(ExerciseSession oldSession, ExerciseSession updatedSession, FeedbackApiResult apiResult)
        {
            // The diff is taken between the session before and after processing; SubmitAnswer
            // later replays it onto the caller's copy of oldSession.
            this.updatedSession = Json.CreateDiff(oldSession, updatedSession);
            this.apiResult = apiResult;
        }
    }

    public abstract class IJallatiaServer
    {
        public static System.Threading.ThreadLocal<IJallatiaServer> _instance;
        /// <summary>
        /// Each thread sees its own value: a thread that never set one gets null here. If _instance
        /// itself was never created, reading it throws.
        /// </summary>
        public static IJallatiaServer instance => _instance.Value;

        protected abstract Task<FeedbackApiResponse> SubmitAnswerImpl(ExerciseSession exerciseSession, Word studentAnswer);

        [Web.RpcIgnore]
        public virtual async Task<FeedbackApiResult> SubmitAnswer(ExerciseSession exerciseSession, Word studentAnswer)
        {
            // The event object is disposed when the block exits, including when SubmitAnswerImpl
            // throws, so its scope covers the whole round trip.
            using(new SubmitAnswerEvent(exerciseSession, studentAnswer))
            {
                var response = await SubmitAnswerImpl(exerciseSession, studentAnswer).ConfigureAwait(false);
                // Mutates the exerciseSession argument itself, so callers observe the updated
                // session without a return value; this must happen before the result is returned.
                Json.PopulateFromDiff(exerciseSession, response.updatedSession);
                return response.apiResult;
            }
        }

        public abstract Task<LearningItemProgressData[]> CreatePracticeSession(PracticeSessionCreationInfo practiceSessionCreationInfo);

        public abstract Task<ExerciseSession> CreateExerciseSessionNew(ExerciseSessionCreationInfo exerciseSessionCreationInfo);

        public abstract Task SendUserReport(string generalMessage, string userMessage, ExerciseSession exerciseSession, FeedbackApiResult feedbackResult);

        public abstract Task<List<PushNotificationData>> GetPushNotifications(UserProfileData ignore);

        public abstract Task<List<bool>> CanBeAddedToPractice(List<ExerciseSessionCreationInfo> creationInfos);
    }

    public class MediaRequestEvent : ProfilingEvent
    {
        public MediaRequestEvent(string description_) : base(description_)
        {
        }
    }

    public class TextDbDownloadRequest : ProfilingEvent
    {
        public TextDbDownloadRequest(ResourceName resourceName) : base((string)resourceName)
        {
        }
    }
}
