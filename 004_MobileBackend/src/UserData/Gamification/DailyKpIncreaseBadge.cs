/*
 * Tracks consecutive calendar days on which the learner earned a positive amount of experience
 * points. The first gain on each day either extends the run, if the previous gain was yesterday,
 * or restarts it at 1. Only an extension is passed to Badge. The first-level value of 3 gives
 * thresholds 3, 6, 12, 24 and 48 days.
 */
using System;
using SolvoVia.Common;
using SolvoVia.UserData.Gamification;

namespace MobileBackend.UserData.Gamification
{
    public class DailyKpIncreaseBadge : Badge
    {
        private int daysInRow;
        private DateTime lastKpIncreaseDate;

        public DailyKpIncreaseBadge()
            : base(Localization.Translate("Daily XP increase"), "kpdaily", DAILY_KP_INCREASE_BADGE_GENERIC_DESC,
                   DAILY_KP_INCREASE_BADGE_DESC, DAILY_KP_INCREASE_BADGE_SHORT_DESC, 3)
        {
            // Tick zero lies far in the past, so the first gain never counts as "yesterday" and
            // starts the run at 1.
            lastKpIncreaseDate = new DateTime(0);
        }

        public static void OnReceiveKnowledgePoints(ExperiencePoints points)
        {
            if (points <= new ExperiencePoints(0))
                return;

            GetBadge<DailyKpIncreaseBadge>().OnReceiveKnowledgePoints();
        }

        private void OnReceiveKnowledgePoints()
        {
            var nowDate = SystemDate.now.Date;
            if (lastKpIncreaseDate.Equals(nowDate))
                return;

            // Both values are date-only, so Days is exact. Last gain Monday and now Tuesday gives
            // 1, and the run goes from 1 to 2. A gap of 2 or more days restarts at 1.
            if ((nowDate - lastKpIncreaseDate).Days == 1)
                OnUpdateBadgeCurrentValue(++daysInRow);
            else
                daysInRow = 1;

            lastKpIncreaseDate = nowDate;
        }
    }
}
