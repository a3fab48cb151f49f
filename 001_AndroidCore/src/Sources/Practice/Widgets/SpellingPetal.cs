/*
 * Spelling variant of PetalObject: it maps the spelling color lists from FeedbackColors to Android
 * colors, and the base class handles sizes, states and drawing.
 */
using System.Collections.Generic;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Mobile.Core.Tools;

namespace Android.Core.Sources.Practice.Widgets
{
    public class SpellingPetal : PetalObject
    {
        public SpellingPetal(int sectorWidth, int sectorHeight, int spacing, int size) 
            : base(sectorWidth, sectorHeight, spacing, size) {}

        /// <summary>
        /// A new list is converted on each access; entries 0 to 2 color the small, medium and large
        /// layers.
        /// </summary>
        protected override IList<Color> NormalColors => FeedbackColors.SpellingNormalColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> LightColors => FeedbackColors.SpellingLightColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> DarkColors => FeedbackColors.SpellingDarkColor.ConvertAll(x => x.ToAndroidColor());

        public override Color DashedLightColor => FeedbackColors.SpellingDashedLightColor.ToAndroidColor();
    }
}
