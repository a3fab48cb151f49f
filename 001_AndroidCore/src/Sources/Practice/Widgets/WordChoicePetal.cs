/*
 * Word choice variant of PetalObject: it provides the word choice color lists from FeedbackColors
 * as Android colors, and the base class does all sizing and drawing.
 */
using System.Collections.Generic;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Mobile.Core.Tools;

namespace Android.Core.Sources.Practice.Widgets
{
    public class WordChoicePetal : PetalObject
    {
        /// <summary>
        /// Each getter converts the source list again; entries 0 to 2 give the small, medium and
        /// large layer colors.
        /// </summary>
        protected override IList<Color> NormalColors => FeedbackColors.WordChoiceNormalColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> LightColors => FeedbackColors.WordChoiceLightColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> DarkColors => FeedbackColors.WordChoiceDarkColor.ConvertAll(x => x.ToAndroidColor());

        public override Color DashedLightColor => FeedbackColors.WordChoiceDashedLightColor.ToAndroidColor();

        public WordChoicePetal(int sectorWidth, int sectorHeight, int spacing, int size) 
            : base(sectorWidth, sectorHeight, spacing, size) { }
    }
}
