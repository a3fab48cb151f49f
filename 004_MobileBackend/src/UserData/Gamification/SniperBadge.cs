/*
 * Counts correct answers in a row, resetting on any wrong one. The first-level value of 5 gives
 * thresholds 5, 10, 20, 40 and 80.
 */
using SolvoVia.Common;

namespace MobileBackend.UserData.Gamification
{
    public class SniperBadge : Badge
    {
        int correctAnswersInRow = 0;

        public SniperBadge()
            : base(Localization.Translate("On target"), "sniper", SNIPER_BADGE_GENERIC_DESC, SNIPER_BADGE_DESC,
                   SNIPER_BADGE_SHORT_DESC, 5)
        {
        }

        public static void OnUserAnswer(bool isCorrectAnswer)
        {
            GetBadge<SniperBadge>().OnUserAnswerImpl(isCorrectAnswer);
        }

        /// <summary>
        /// A wrong answer zeroes the run without storing the profile. The next correct answer
        /// stores the count through OnUpdateBadgeCurrentValue.
        /// </summary>
        private void OnUserAnswerImpl(bool isCorrectAnswer)
        {
            if (isCorrectAnswer)
                OnUpdateBadgeCurrentValue(++correctAnswersInRow);
            else
                correctAnswersInRow = 0;
        }
    }
}
