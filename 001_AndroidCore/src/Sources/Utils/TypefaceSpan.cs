/*
 * Applies one typeface to a text span, both when text is measured and when it is drawn, so
 * measured widths match the drawn glyphs; subpixel text is enabled in both steps.
 */
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace Android.Core.Sources.Utils
{
	internal class TypefaceSpan : MetricAffectingSpan
	{
		private Typeface mTypeface;

		public TypefaceSpan(Typeface typeface)
		{
			mTypeface = typeface;
		}
		
		public override void UpdateMeasureState(TextPaint p)
		{
			p.SetTypeface(mTypeface);
			p.Flags |= PaintFlags.SubpixelText;
		}
		
		public override void UpdateDrawState(TextPaint tp)
		{
			tp.SetTypeface(mTypeface);
			tp.Flags |= PaintFlags.SubpixelText;
		}
	}
}
