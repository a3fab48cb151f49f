/*
 * Turns a gamification Badge into the title, colour, text and image paths that views show. Static
 * helpers map a badge level to a title and colour, with levels 0 and 1 drawn from the mobile
 * configuration and higher levels from fixed values. The instance properties read the wrapped
 * Model for each access.
 */
using Mobile.Core.Tools;
using MobileBackend.UserData.Gamification;
using MobileBackend.UserData;
using SolvoVia.Common;
using Mobile.ViewModel;
using Mobile.Tools;
using Mobile.Statistics;

namespace Mobile.Core.ViewModel.Statistics
{
    /// <summary>
    /// Badge view model.
    /// </summary>
    public class BadgeViewModel : IndexedViewModel<MobileBackend.UserData.Gamification.Badge>, IBadgeInfoAlertViewModel
    {
        internal static class Factory
        {
            /// <summary>
            /// Each call builds a new Color from the configured badge colour value.
            /// </summary>
            public static Color GetBadgeDefaultColor()
            {
                return new Color(Application.mobileConfig.badgeColor);
            }

            public static string GetBadgeDefaultTitle()
            {
                return Application.mobileConfig.badgeTitle;
            }
        }


        public static string GetLevelTitle(int level)
        {
            // Level 0 is "Locked", 1 is the configured default title, and 2 to 5 are Bronze,
            // Silver, Gold and Platinum.
            string[] levelText =
            {
                Localization.Translate("Locked"),
                Factory.GetBadgeDefaultTitle(),
                Localization.Translate("Bronze"),
                Localization.Translate("Silver"),
                Localization.Translate("Gold"),
                Localization.Translate("Platinum"),
            };

            // Levels outside the array fall back to a formatted label. For example, level 7 gives
            // the translated "LEVEL 7".
            return level >= 0 && level < levelText.Length ? levelText[level] : Localization.Translate("LEVEL {0}", level);
        }

        public static Color GetLevelColor(int level)
        {
            // Levels 0 and 1 share the configured default colour, and levels 2 to 5 use fixed RGB
            // values with full alpha 255.
            Color[] color =
            {
                Factory.GetBadgeDefaultColor(),
                Factory.GetBadgeDefaultColor(),
                Color.FromRGB(166, 143, 79, 255),
                Color.FromRGB(131, 145, 147, 255),
                Color.FromRGB(240, 174, 14, 255),
                Color.FromRGB(239, 78, 34, 255)
            };

            // Out-of-range levels, negative or above 5, reuse the default colour at index 0.
            return level >= 0 && level < color.Length ? color[level] : color[0];
        }

        /// <summary>
        /// A badge wrapped without a position gets IndexPath.Infinity as its index.
        /// </summary>
        public BadgeViewModel(Badge model)
            : base(model, Core.Tools.IndexPath.Infinity)
        {
        }

        public BadgeViewModel(Badge model, IndexPath indexPath)
            : base(model, indexPath)
        {
        }

        public string LevelText => GetLevelTitle(Model.level);
        public Color LevelColor => GetLevelColor(Model.level);
        public string Name => Model.title;
        public string Description => Model.description;
        public string ShortDescription => Model.shortDescription;
        /// <summary>
        /// Any level other than 0 counts as unlocked, including negative levels.
        /// </summary>
        public bool Unlocked => Model.level != 0;

        public string BadgeUpdatedText
        {
            get
            {
                // Level 1 shows the plain unlocked text. Higher levels name the badge and its
                // level, so level 3 gives "Badge <name> Silver achieved".
                return Model.level == 1
                           ? Localization.Translate("Badge unlocked")
                           : Localization.Translate("Badge {0} {1} achieved", Name, LevelText);
            }
        }

        public File Image
        {
            get
            {
                // The image file name comes from the model, under the statistics badges folder.
                // DefaultImage uses the same folder with the default image name.
                return File.FromPath("Images/Controller/Statistics/Badges/" + (Model.imageName));
            }
        }

        public File DefaultImage
        {
            get
            {
                return File.FromPath("Images/Controller/Statistics/Badges/" + (Model.defaultImageName));
            }
        }

        public int Level => Model.level;

    }
}
