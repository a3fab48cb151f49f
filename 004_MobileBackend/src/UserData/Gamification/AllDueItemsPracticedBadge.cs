/*
 * Tracks a streak of days on which the learner cleared every due card, and feeds that count to the
 * shared Badge level logic. Before each card is practised, OnBeforePracticingCard clears the
 * streak if the card is overdue. After a session, OnFinishedPracticeSession adds one to the streak
 * if no due cards are left and the streak has not already been credited today. Both entry points
 * find the profile's instance through GetBadge.
 */
using System;
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using System.Threading.Tasks;

namespace MobileBackend.UserData.Gamification
{
    public class AllDueItemsPracticedBadge : Badge
    {
        internal int daysInRow;

        DateTime lastReceivedBadgeDate;

        public AllDueItemsPracticedBadge()
            : base(Localization.Translate("All today's words practised"), "alldone", ALL_DUE_ITEMS_PRACTICED_GENERIC_BADGE_DESC,
                   ALL_DUE_ITEMS_PRACTICED_BADGE_DESC, ALL_DUE_ITEMS_PRACTICED_BADGE_SHORT_DESC, 1)
        {
        }

        public static void OnBeforePracticingCard(LearningItemProgress progress)
        {
            GetBadge<AllDueItemsPracticedBadge>().OnPracticedCardImpl(progress);
        }

        private void OnPracticedCardImpl(LearningItemProgress progress)
        {
            // An activated card whose due date lies a whole day or more before today's date resets
            // the streak. Days truncates, so a card due 3 days ago gives 3 and resets it. A card
            // that is not activated counts as 0 and leaves the streak alone.
            if ((progress.isActivated ? (SystemDate.now.Date - progress.dueDate).Days : 0) != 0)
                Reset();
        }

        void Reset()
        {
            daysInRow = 0;
            UserProfile.Retrieve().Store();
        }

        public static async Task OnFinishedPracticeSession()
        {
            await GetBadge<AllDueItemsPracticedBadge>().OnFinishedPracticeSessionImpl().ConfigureAwait(false);
        }

        private async Task OnFinishedPracticeSessionImpl()
        {
            // Comparing dates lets the streak grow at most once per calendar day, however many
            // sessions end with an empty queue. With a first-level value of 1, the thresholds are
            // 1, 2, 4, 8 and 16 days.
            if (await LearningItemProgress.GetDueProgressesCount().ConfigureAwait(false) == 0 && lastReceivedBadgeDate.Date != SystemDate.now.Date)
            {
                lastReceivedBadgeDate = SystemDate.now;
                OnUpdateBadgeCurrentValue(++daysInRow);
            }
        }
    }
}
