/*
 * Builds the immutable feedback record for an answer: a message, a hint type, a point value and an
 * optional core hint. CorrectAnswer gives the sought word itself after a give-up hint. Otherwise
 * it picks one of three translated message pools by whether a cost hint was used and whether this
 * was the first attempt, then draws a random entry with Platform.random.
 */
using SolvoVia.Common;
using SolvoVia.Nlp;
using JetBrains.Annotations;

namespace SolvoVia.FeedbackApi.IntelligentHints
{
    public class IntelligentHint
    {
        [NotNull] public readonly string feedbackMessage;
        [NotNull] public readonly IntelligentHintType type;
        public readonly int points;
        [CanBeNull] public readonly CoreFeedbackApi.BaseHint hint;

        [UsedImplicitly] public IntelligentHint()
        {
        }

        internal static string[] correctFirstAttemptUserAnswerMessages =
	        {
		        "Excellent!".Translate()
	        };

	    internal static string[] correctAnswerUserKnewMessages =
	        {
		        "Good job!".Translate(),
		        "Well done!".Translate(),
		        "Excellent!".Translate(),
		        "Very good!".Translate()
	        };

	    internal static string[] correctAnswerUserDidntKnowWordMessages =
	        {
		        "Correct!".Translate()
	        };
		public static IntelligentHint CorrectAnswer(PosTaggedWord correctAnswer, int attemptCount,
			bool costHintUsed, bool giveUpHintUsed)
		{
			// A give-up outranks both other flags, and every branch awards 14 points.
			if (giveUpHintUsed)
				return new IntelligentHint(IntelligentHintType.CORRECT_ANSWER, points: 14,
					feedbackMessage: $"The word we were looking for is '{correctAnswer.value}'.");
			// The cost hint outranks the attempt count: costHintUsed true with attemptCount 0
			// still draws from correctAnswerUserDidntKnowWordMessages.
			var candidates = costHintUsed ? correctAnswerUserDidntKnowWordMessages :
				attemptCount == 0 ? correctFirstAttemptUserAnswerMessages : correctAnswerUserKnewMessages;
			var randomMessage = candidates[Platform.random.Next(candidates.Length)];
			return new IntelligentHint(IntelligentHintType.CORRECT_ANSWER, points: 14, feedbackMessage: randomMessage);
		}

        public IntelligentHint(IntelligentHintType type, int points, string feedbackMessage, CoreFeedbackApi.BaseHint hint = null)
        {
            this.feedbackMessage = feedbackMessage;
            this.type = type;
            this.hint = hint;
            this.points = points;
        }

        public bool isCorrectAnswer => type == IntelligentHintType.CORRECT_ANSWER;
    }
}
