/*
 * Adapts a plain image path, title and description to the badge info alert interface, filling the
 * other members with fixed values.
 */
using Mobile.Tools;

namespace Mobile.Statistics
{
    public class StatisticsInfoViewModel : IBadgeInfoAlertViewModel
    {
        public StatisticsInfoViewModel(string imagePath, string title, string description)
        {
            Name = title;
            Description = description;
            Image = File.FromPath(imagePath);
        }

        public File Image { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string LevelText { get { return ""; } }
        /// <summary>
        /// An all-zero colour, and LevelText is empty, so no level information is shown for these
        /// items.
        /// </summary>
        public Color LevelColor { get { return Color.FromRGB(0, 0, 0, 0); } }
        public string ShortDescription { get { return Description; } }
        /// <summary>
        /// Always unlocked and mirrors Description as the short text, so the alert treats it like
        /// an earned badge.
        /// </summary>
        public bool Unlocked { get { return true; } }
        public File DefaultImage { get { return File.FromPath(""); } }
    }
}
