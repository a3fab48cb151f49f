using Mobile.Tools.Localized;

namespace Android.Core.Sources.Models
{
    /// <summary>
    /// The enum values match the sub-tab indices; an unknown id yields an empty title.
    /// </summary>
    class StatisticsBottomTab {
        public enum TabId {
            EXPERIENCE = 0,
            VALMETRA = 1,
            BADGES = 2
        }

        public static string GetTitleString(TabId tabId)
        {
            switch (tabId)
            {
                case TabId.EXPERIENCE:
                    return Statistics.ExperienceLabel;
                case TabId.VALMETRA:
                    return Statistics.ValmetraLabel;
                case TabId.BADGES:
                    return Statistics.BadgesLabel;
                default:
                    return "";
            }
        }
    }
}
