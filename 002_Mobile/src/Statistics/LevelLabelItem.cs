/*
 * Names the three tuple items of a chart level marker: label text, vertical value and colour.
 */
using System;
using Mobile.Tools;

namespace Mobile.Statistics
{
    /// <summary>
    /// Inherits Tuple equality, so two labels with the same text, position and colour compare
    /// equal.
    /// </summary>
    public sealed class LevelLabelItem : Tuple<string, float, Mobile.Tools.Color>
    {
        public LevelLabelItem(string title, float positionY, Tools.Color color)
            : base(title, positionY, color)
        {
        }

        public string Title
        {
            get { return this.Item1; }
        }

        public float PositionY
        {
            get { return this.Item2; }
        }

        public Mobile.Tools.Color Color
        {
            get { return this.Item3; }
        }
    }
}
