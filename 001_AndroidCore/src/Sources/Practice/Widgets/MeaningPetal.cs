/*
 * Meaning variant of PetalObject: it supplies the meaning color lists from FeedbackColors,
 * converted to Android colors, and the base class does the rest.
 */
using System.Collections.Generic;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Mobile.Core.Tools;

namespace Android.Core.Sources.Practice.Widgets
{
    public class MeaningPetal : PetalObject
    {
        protected override IList<Color> NormalColors => FeedbackColors.MeaningNormalColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> LightColors => FeedbackColors.MeaningLightColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> DarkColors => FeedbackColors.MeaningDarkColor.ConvertAll(x => x.ToAndroidColor());

        public override Color DashedLightColor => FeedbackColors.MeaningDashedLightColor.ToAndroidColor();

        /// <summary>
        /// The base casts size to PetalSize, so 0 draws a dashed outline and 1 to 3 draw that many
        /// filled layers.
        /// </summary>
        public MeaningPetal(int sectorWidth, int sectorHeight, int spacing, int size) 
            : base(sectorWidth, sectorHeight, spacing, size) { }
    }
}
