/*
 * Immutable description of one level marker: its title, colour, one or two Y positions and display
 * flags, all fixed in the constructor.
 */
using SolvoVia.UserData.Gamification;

namespace Mobile.Refactored
{
    public class LevelLabelItem
    {
        public readonly string Title;
        public readonly float PositionY0;
        public readonly float PositionY1;
        public readonly Tools.Color Color;

        public readonly bool ShowTitle;
        public readonly bool InProtter;
        public readonly bool IsMask;

        public LevelLabelItem(string title, float initialPosition, Tools.Color color, bool showTitle = true, bool inPlotter = false, bool isMask = false)
        {
            Title = title;
            PositionY0 = initialPosition;
            Color = color;
            ShowTitle = showTitle;
            InProtter = inPlotter;
            IsMask = isMask;
        }
        /// <summary>
        /// Chains to the first constructor and then sets PositionY1, which stays 0 when the first
        /// constructor is used alone.
        /// </summary>
        public LevelLabelItem(string title, float initialPosition, float finalPosition, Tools.Color color, bool showTitle = true, bool inPlotter = false, bool isMask = false)
            :this(title,initialPosition, color, showTitle, inPlotter, isMask)
        {
            PositionY1 = finalPosition;
        }

    }
}
