/*
 * Draws a bracket-like marker under a character range [StartBound, EndBound) of a text view: a
 * short vertical tick at the range start, another at the range end, and an underline along the
 * bottom of each covered line. Android calls DrawBackground once per rendered line. It clamps the
 * range to that line, measures text widths with the line's Paint to get the horizontal extent, and
 * reuses one RectF. The first and last helpers run before DrawMiddle, so a start tick drawn in the
 * same call already shifts the underline's left end.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Java.Lang;

namespace Android.Core.Sources.Practice.CustomEditText
{
    internal class LetterLineBackgroundSpan : Java.Lang.Object, ILineBackgroundSpan, IParagraphStyle
    {
        public const double HEIGHT_COEF = 0.8;
        private const double LINES_CROSSING_COEF = 0.2;

        private readonly RectF mRectF = new RectF();
        private readonly int lineWidth;
        private readonly Paint mCPaint;

        /// <summary>
        /// Exclusive end of the marked range; a line starting at or after it is skipped.
        /// </summary>
        public int EndBound;
        public int StartBound;

        /// <summary>
        /// Set by DrawFirst and read by DrawMiddle to pull the underline's left end in to the start
        /// tick.
        /// </summary>
        private bool drawnFirst = false;

        public float PaddingLeft { get; set; }
        public float PaddingRight { get; set; }
        public float MinWidth { private get; set; }

        public LetterLineBackgroundSpan(Context context)
        {
            lineWidth = 4;
            mCPaint = new Paint
            {
                Color = context.Resources.GetColor(Resource.Color.practice_gap_color),
                StrokeWidth = lineWidth,
                AntiAlias = true
            };
        }

        void ILineBackgroundSpan.DrawBackground(Canvas c, Paint p, int Left, int Right, int top, int baseline, int Bottom, ICharSequence text, int start, int end, int lnum)
        {
            // Skips lines that don't overlap the range. For example, with bounds 5..12, a line
            // covering 12..20 fails the start >= EndBound check.
            if (end <= StartBound || start >= EndBound)
            {
                return;
            }
            var s = System.Math.Max(StartBound, start);
            var e = System.Math.Min(end, EndBound);

            // Despite its name, this is the pixel width of the text from the line start up to the
            // range start, which becomes the left x of the marker.
            var punctuation = p.MeasureText(ExtractText(text, start, s));
            var length = p.MeasureText(ExtractText(text, s, e));

            var right = EndBound > end ? c.Width : punctuation + System.Math.Max(MinWidth, length);
            mRectF.Set(punctuation, top, right, Bottom);
            if (s == StartBound)
            {
                DrawFirst(c, mRectF);
            }
            if (e == EndBound)
            {
                DrawLast(c, mRectF);
            }
            DrawMiddle(c, mRectF);
        }

        public void SetBounds(int start, int end)
        {
            StartBound = start;
            EndBound = end;
        }

        private void DrawLast(Canvas c, RectF rectF)
        {
            // The end tick sits Bottom * 0.2 left of Right. It runs from the bottom up to 80% of
            // the line height: with top 0 and bottom 50, that is from y 50 to y 40.
            var X = (float)(rectF.Right - rectF.Bottom * LINES_CROSSING_COEF) + PaddingRight;
            var Y = (float)((rectF.Bottom - rectF.Top) * HEIGHT_COEF) + rectF.Top;

            c.DrawLine(X, rectF.Bottom, X, Y, mCPaint);
        }

        private void DrawMiddle(Canvas c, RectF rectF)
        {
            // Half the stroke width is added so the underline meets the centre of the end tick.
            var X = (float)(rectF.Right - rectF.Bottom * LINES_CROSSING_COEF + lineWidth / 2) + PaddingRight;
            var x = (float)((rectF.Left) + (drawnFirst ? rectF.Bottom * LINES_CROSSING_COEF - lineWidth / 2 : 0)) - PaddingLeft;

            c.DrawLine(x, rectF.Bottom, X, rectF.Bottom, mCPaint);
        }

        private void DrawFirst(Canvas c, RectF rectF)
        {
            drawnFirst = true;
            // Mirrors DrawLast, placing the tick Bottom * 0.2 to the right of Left.
            var X = (float)(rectF.Left + rectF.Bottom * LINES_CROSSING_COEF) - PaddingLeft;
            var Y = (float)((rectF.Bottom - rectF.Top) * HEIGHT_COEF) + rectF.Top;

            c.DrawLine(X, Y, X, rectF.Bottom, mCPaint);
        }

        private string ExtractText(ICharSequence text, int start, int end)
        {
            return text.SubSequence(start, end);
        }
    }
}
