/*
 * Grammar variant of PetalObject, which handles all sizing, state and drawing; this class only
 * supplies the grammar color lists from FeedbackColors as Android colors.
 */
using System.Collections.Generic;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Mobile.Core.Tools;

namespace Android.Core.Sources.Practice.Widgets
{
    public class GrammarPetal : PetalObject
    {
        /// <summary>
        /// Each access converts the list again. Entries 0 to 2 serve as the small, medium and large
        /// layer colors.
        /// </summary>
        protected override IList<Color> NormalColors => FeedbackColors.GrammarNormalColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> LightColors => FeedbackColors.GrammarLightColor.ConvertAll(x => x.ToAndroidColor());

        protected override IList<Color> DarkColors => FeedbackColors.GrammarDarkColor.ConvertAll(x => x.ToAndroidColor());

        public override Color DashedLightColor => FeedbackColors.GrammarDashedLightColor.ToAndroidColor();

        public GrammarPetal(int sectorWidth, int sectorHeight, int spacing, int size) 
            : base(sectorWidth, sectorHeight, spacing, size) { }
    }
}
