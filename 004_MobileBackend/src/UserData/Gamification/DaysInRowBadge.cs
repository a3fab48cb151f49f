/*
 * Tracks a badge for practicing on most days of each week and reports the number of completed
 * weeks in a row.
 */
using System;
using SolvoVia.Common;

namespace MobileBackend.UserData.Gamification
{
    /// <summary>
    /// Each 7-day window may hold at most 2 missed days. The window closes once 7 days, practiced
    /// or missed, have been counted.
    /// </summary>
    public class DaysInRowBadge : Badge
    {
        internal int weeksInRow;
        internal int currentWeekPracticedDays;
        internal int currentWeekNotPracticedDays;
        /// <summary>
        /// Starts at DateTime's default, so the first session gives a huge gap and is counted as a
        /// single practiced day after a reset.
        /// </summary>
        DateTime lastPracticedDate = new DateTime();

        public DaysInRowBadge()
            : base(Localization.Translate("Days in a row"), "5days",
                   DAYS_IN_A_ROW_BADGE_GENERIC_DESC, DAYS_IN_A_ROW_BADGE_DESC, DAYS_IN_A_ROW_BADGE_SHORT_DESC,
                   1)
        {
        }

        public static void OnStartPracticeSession()
        {
            GetBadge<DaysInRowBadge>().OnStartPracticeSessionImpl();
        }

        void Reset()
        {
            weeksInRow = 0;
            currentWeekPracticedDays = 0;
            currentWeekNotPracticedDays = 0;
        }

        void OnStartPracticeSessionImpl()
        {
            // Uses calendar days, so a second session on the same day changes nothing.
            int dayDiff = (SystemDate.now.Date - lastPracticedDate).Days;
            if (dayDiff == 0)
                return;

            // A gap of 5 or more days breaks the streak outright, and the current day is then
            // counted as the only practiced day.
            if (dayDiff > 4) {
                Reset();
                dayDiff = 1;
            }

            // Each day in the gap is counted as missed except today; for a gap of 3 this gives two
            // missed days and then one practiced day.
            while (dayDiff > 0) {
                if (dayDiff == 1) currentWeekPracticedDays++;
                else currentWeekNotPracticedDays++;

                if (currentWeekNotPracticedDays > 2) {
                    Reset();
                    continue;
                }

                // For example, 6 practiced days and 1 missed day close the window and increase
                // weeksInRow by one.
                if (currentWeekPracticedDays + currentWeekNotPracticedDays >= 7) {
                    currentWeekPracticedDays = 0;
                    currentWeekNotPracticedDays = 0;
                    OnUpdateBadgeCurrentValue(++weeksInRow);
                }

                --dayDiff;
            }

            lastPracticedDate = SystemDate.now.Date;
            UserProfile.Retrieve().Store();
        }
    }
}
