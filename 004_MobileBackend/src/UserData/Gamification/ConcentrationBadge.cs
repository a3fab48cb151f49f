/*
 * Counts practice sessions completed back to back and feeds the count to Badge. A flag marks a
 * session that has started but not finished. If a new session starts while the flag is still set,
 * the streak drops to zero. The first-level value of 3 gives thresholds 3, 6, 12, 24 and 48.
 */
using SolvoVia.Common;

namespace MobileBackend.UserData.Gamification
{
    public class ConcentrationBadge : Badge
    {
        internal int completedPracticeSessionInRow = 0;
        bool isPracticeSessionStarted = false;

        public ConcentrationBadge()
            : base(Localization.Translate("Concentration"), "concentration", CONCENTRATION_BADGE_GENERIC_DESC,
                   CONCENTRATION_BADGE_DESC, CONCENTRATION_BADGE_SHORT_DESC, 3)
        {
        }

        public static void OnStartPracticeSession()
        {
            GetBadge<ConcentrationBadge>().OnStartPracticeSessionImpl();
        }

        /// <summary>
        /// A set flag means the previous session never reached OnFinishedPracticeSession, so the
        /// run of completed sessions is broken.
        /// </summary>
        private void OnStartPracticeSessionImpl()
        {
            if (isPracticeSessionStarted)
                completedPracticeSessionInRow = 0;

            isPracticeSessionStarted = true;
            UserProfile.Retrieve().Store();
        }

        public static void OnFinishedPracticeSession()
        {
            GetBadge<ConcentrationBadge>().OnFinishedPracticeSessionImpl();
        }

        /// <summary>
        /// Clearing the flag before counting means the next start is not treated as an abandoned
        /// session.
        /// </summary>
        private void OnFinishedPracticeSessionImpl()
        {
            isPracticeSessionStarted = false;
            OnUpdateBadgeCurrentValue(++completedPracticeSessionInRow);
        }
    }
}
