/*
 * Counts dictionary word-list cards at the moment they are practised for the first time, and
 * levels up at fixed counts. Those counts replace the computed thresholds.
 */
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;

namespace MobileBackend.UserData.Gamification
{
    public class ExtraMileBadge : Badge
    {
        internal int activatedAndPracticedDictionaryCards = 0;

        public ExtraMileBadge()
            : base(Localization.Translate("Extra mile"), "extra", EXTRA_MILE_BADGE_GENERIC_DESC, EXTRA_MILE_BADGE_DESC,
                   EXTRA_MILE_BADGE_SHORT_DESC, 0)
        {
            // The first-level value of 0 leaves the computed thresholds all zero, so they are
            // replaced here with fixed counts.
            levelsValues = new[] {10, 20, 100, 500, 1000};
        }

        public static void OnBeforePracticingCard(LearningItemProgress progress)
        {
            GetBadge<ExtraMileBadge>().OnPracticedCardImpl(progress);
        }

        private void OnPracticedCardImpl(LearningItemProgress progress)
        {
            // Runs before the card's practice is recorded, so wasPracticed is still false only on
            // that card's first practice. Each card therefore counts once.
            if (!progress.wasPracticed && progress.isDictionaryMyWordListItem)
                OnUpdateBadgeCurrentValue(++activatedAndPracticedDictionaryCards);
        }
    }
}
