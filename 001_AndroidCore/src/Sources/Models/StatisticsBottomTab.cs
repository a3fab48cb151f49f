/*
 * Defines the three statistics bottom tabs with fixed integer ids, exposes those ids as constant
 * indexes, and maps each id to its localized title.
 */
using static Mobile.Tools.Localized;

namespace Android.Core.Sources.Models
{
    class StatisticsBottomTab {
        public enum TabId {
            EXPERIENCE = 0,
            VALMETRA = 1,
            BADGES = 2
        }

        public const int EXPERIENCE_TAB_INDEX = (int)TabId.EXPERIENCE;
        public const int VALMETRA_TAB_INDEX = (int)TabId.VALMETRA;
        public const int BADGES_TAB_INDEX = (int)TabId.BADGES;

        public static string GetTitleString(TabId tabId)
        {
            switch (tabId)
            {
                case TabId.EXPERIENCE:
                    return Mobile.Tools.Localized.Statistics.ExperienceLabel;
                case TabId.VALMETRA:
                    return Mobile.Tools.Localized.Statistics.ValmetraLabel;
                case TabId.BADGES:
                    return Mobile.Tools.Localized.Statistics.BadgesLabel;
                // Any value outside the three defined ids, such as a cast from 3, gets an empty
                // title.
                default:
                    return "";
            }
        }
    }
}
