/*
 * Holds the app's custom typefaces, loaded from assets. Its helpers apply a typeface, color and
 * size to text views, build styled spannable strings, and set text sizes from dimension resources.
 * The typeface properties stay null until initializeTypefaces has run with a context, so it has to
 * be called before any of them is passed to the helpers.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using SolvoVia.Common;

namespace Android.Core.Sources.Utils
{
    public static class FontsUtil
    {
        public static Typeface TimesNewRoman { get; private set; }

        public static Typeface TimesNewRomanItalic { get; private set; }

        public static Typeface TimesNewRomanBold { get; private set; }

        public static Typeface TimesNewRomanBoldItalic { get; private set; }

        public static Typeface BaufraDemibold { get; private set; }

        public static Typeface BaufraMedium { get; private set; }

        public static Typeface BaufraRegular { get; private set; }

        /// <summary>
        /// Loads every typeface from the app's asset folder, and this is the only place the
        /// properties can be set.
        /// </summary>
        public static void initializeTypefaces(Context context)
        {
            TimesNewRoman = Typeface.CreateFromAsset(context.Assets, "Fonts/TIMES.TTF");
            TimesNewRomanBold = Typeface.CreateFromAsset(context.Assets, "Fonts/TIMESBD.TTF");
            TimesNewRomanBoldItalic = Typeface.CreateFromAsset(context.Assets, "Fonts/TIMESBI.TTF");
            TimesNewRomanItalic = Typeface.CreateFromAsset(context.Assets, "Fonts/TIMESI.TTF");

            BaufraDemibold = Typeface.CreateFromAsset(context.Assets, "Fonts/baufra-jallatia-demibold.ttf");
            BaufraMedium = Typeface.CreateFromAsset(context.Assets, "Fonts/baufra-jallatia-medium.ttf");
            BaufraRegular = Typeface.CreateFromAsset(context.Assets, "Fonts/baufra-jallatia-regular.ttf");
        }

        public static void applyCustomFont(this TextView view, Typeface typeface)
        {
            view.Typeface = typeface;
            // Adds subpixel text positioning to the existing paint flags rather than replacing
            // them.
            view.PaintFlags |= PaintFlags.SubpixelText;
        }

        public static void applyCustomFont(this Button view, Typeface typeface)
        {
            view.Typeface = typeface;
            view.PaintFlags |= PaintFlags.SubpixelText;
        }

        /// <summary>
        /// A null color leaves the current text color, and a size of 0 leaves the current size. Any
        /// other size is taken in dp, so 14 renders at 28 px on a density-2 screen.
        /// </summary>
        public static void applyCustomFont(this TextView view, Typeface typeface, Color? color, int size = 0)
        {
            applyCustomFont(view, typeface);

            if (color != null)
            {
                view.SetTextColor((Color)color);
            }

            if (size != 0)
            {
                view.SetTextSize(Util.ComplexUnitType.Dip, size);
            }
        }

        public static void ApplyFontSize(this TextView view, int dimension)
        {
            // GetDimensionPixelSize already yields whole pixels, so the size is set with the pixel
            // unit to avoid scaling it a second time.
            view.SetTextSize(Util.ComplexUnitType.Px, view.Resources.GetDimensionPixelSize(dimension));
        }

        public static SpannableString getFontStyledString(string text, Typeface typeface)
        {
            // A null text becomes an empty string, so the spans cover a zero-length range.
            var spannableString = new SpannableString(text ?? "");
            spannableString.SetSpan(new TypefaceSpan(typeface), 0, spannableString.Length(), SpanTypes.ExclusiveExclusive);
            return spannableString;
        }

        public static SpannableString getFontStyledString(string text, Typeface typeface, Color textColor, int textSize = 0)
        {
            var spannableString = getFontStyledString(text, typeface);
            spannableString.SetSpan(new ForegroundColorSpan(textColor), 0, spannableString.Length(),
                SpanTypes.ExclusiveExclusive);

            if (textSize != 0)
            {
                // The true flag makes the size a dp value, not pixels.
                spannableString.SetSpan(new AbsoluteSizeSpan(textSize, true), 0, spannableString.Length(),
                    SpanTypes.ExclusiveExclusive);
            }

            return spannableString;
        }

        public static void SetRegistrationValueFontSize(this TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_sense_value_font, textView.Context);
        }

        public static void SetDefinitionSenseValueFontSize(this TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_sense_value_font, textView.Context);
        }

        public static void SetPracticeHeaderFontSize(TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.practice_header_font, textView.Context);
        }

        public static void SetDefinitionPracticeValueFontSize(TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_practice_value_font, textView.Context);
        }
        public static void SetGapDefinitionPracticeValueFontSize(TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_sense_value_font, textView.Context);
        }

        public static void SetDefinitionTitleFontSize(this TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_title_font, textView.Context);
        }

        public static void SetExamplesFontSize(this TextView textView)
        {
            textView.TextSize = GetFontSize(Resource.Dimension.definition_title_font, textView.Context);
        }

        /// <summary>
        /// Converts a dimension resource into the sp value that the TextSize setter expects by
        /// dividing the resource's pixel size by density times font scale. For example, a 16sp
        /// dimension with density 2 and font scale 1.5 resolves to 48 px, and 48 / 3 = 16. The
        /// setter then turns 16 sp back into 48 px, so the system font scale is applied once, not
        /// twice.
        /// </summary>
        private static float GetFontSize(int resource, Context context)
        {
            var scale = context.Resources.Configuration.FontScale;
            var metrics = context.Resources.DisplayMetrics.Density;
            var rawValue = context.Resources.GetDimension(resource);
            var totalDisplayScale = scale * metrics;
            return rawValue / totalDisplayScale;
        }
    }
}
