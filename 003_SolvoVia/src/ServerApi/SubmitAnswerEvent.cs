using SolvoVia.Common;
using SolvoVia.Nlp;
using static SolvoVia.CoreFeedbackApi;

namespace EventModelException
{
    /// <summary>
    /// Profiles one answer submission, from sending it to applying the server's changes.
    /// </summary>
    public class SubmitAnswerEvent : ProfilingEvent
    {
        public SubmitAnswerEvent(ExerciseSession exerciseSession, Word studentAnswer)
            : base("answer " + studentAnswer)
        {
        }
    }
}
