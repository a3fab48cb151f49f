/*
 * Implements IJallatiaServer on the client side. Each override passes its arguments unchanged to
 * RpcClient.Invoke under the matching method name and casts the returned object to the declared
 * result type.
 */
using System;
using System.Collections.Generic;
using SolvoVia;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.Nlp;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using SolvoVia.Web;
using System.Threading.Tasks;

namespace MobileBackend.ServerApi
{

    public class JallatiaServerClient : IJallatiaServer
    {
        private readonly RpcClient rpcClient;


        public JallatiaServerClient(string serverAddress)
        {
            // Calls are resolved against the IJallatiaServer contract, so every method name passed
            // to Invoke must match a member of that interface.
            rpcClient = new RpcClient(serverAddress, typeof(IJallatiaServer));
        }

        protected override async Task<FeedbackApiResponse> SubmitAnswerImpl(ExerciseSession exerciseSession, Word studentAnswer)
        {
            // The protected SubmitAnswerImpl is invoked remotely by its own name, the same way the
            // public members are.
            return (FeedbackApiResponse)await rpcClient.Invoke("SubmitAnswerImpl", exerciseSession, studentAnswer).ConfigureAwait(false);
        }

        public override async Task<LearningItemProgressData[]> CreatePracticeSession(PracticeSessionCreationInfo practiceSessionCreationInfo)
        {
            // A direct cast is used, so a null result passes through as null, and a result of any
            // other type throws InvalidCastException.
            return (LearningItemProgressData[])await rpcClient.Invoke("CreatePracticeSession", practiceSessionCreationInfo).ConfigureAwait(false);
        }

        public override async Task<ExerciseSession> CreateExerciseSessionNew(ExerciseSessionCreationInfo exerciseSessionCreationInfo)
        {
            return (ExerciseSession)await rpcClient.Invoke("CreateExerciseSessionNew", exerciseSessionCreationInfo).ConfigureAwait(false);
        }

        public override async Task SendUserReport(string generalMessage, string userMessage, ExerciseSession exerciseSession, FeedbackApiResult feedbackResult)
        {
            // There is no result to cast; awaiting only surfaces completion or an exception from
            // the remote call.
            await rpcClient.Invoke("SendUserReport", generalMessage, userMessage, exerciseSession, feedbackResult).ConfigureAwait(false);
        }

        public override async Task<List<PushNotificationData>> GetPushNotifications(UserProfileData ignore)
        {
            // The parameter named ignore is still sent to the server as an argument.
            return (List<PushNotificationData>)await rpcClient.Invoke("GetPushNotifications", ignore).ConfigureAwait(false);
        }

        public override async Task<List<Boolean>> CanBeAddedToPractice(List<ExerciseSessionCreationInfo> creationInfos)
        {
            // The server is expected to return a list of flags for the creation infos sent.
            return (List<Boolean>)await rpcClient.Invoke("CanBeAddedToPractice", creationInfos).ConfigureAwait(false);
        }
    }
}
