/*
 * Image view that draws a points count and a localized points label over its drawable.
 * setPointsEarned stores the text and requests a redraw. OnDraw draws the base image first; then,
 * when points are set, it draws both text lines in white, with positions and size derived from the
 * view height.
 */
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Util;
using Android.Widget;
using Android.Core.Sources.Utils;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Home.Widgets
{
    /// <summary>
    /// Represents a badge button with vector icon a number of points.
    /// </summary>
    public class EarnedPointsBadge : ImageView
    {
        string points;
        public EarnedPointsBadge(Context context) : base(context)
        {
        }

        public EarnedPointsBadge(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EarnedPointsBadge(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (points == null) return;

            Rect rect = new Rect();

            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.Color = Color.White;
            paint.SetStyle(Paint.Style.Fill);
            // Text size scales with height using integer division: Height 90 gives size 30, and
            // the number is centred at x 45 with its baseline near 42.9.
            paint.TextSize = Height / 3;
            paint.TextAlign = Paint.Align.Center;
            paint.SetTypeface(Typeface.Create(FontsUtil.BaufraRegular, TypefaceStyle.Bold));

            // Measures the number so the label line below can be placed from its width and height.
            paint.GetTextBounds(points, 0, points.Length, rect);
            canvas.DrawText(points, Height / 2f, Height / 2.1f, paint);
            // The label sits one number-height below centre, shifted left by a sixth of the
            // number's width; at Height 90 with a number 20 pixels tall and 30 wide the baseline
            // is at 65 and the x at 40.
            canvas.DrawText(Localized.Home.Pts, Height / 2f - rect.Width() / 6f, Height / 2f + rect.Height(), paint);
        }

        public void setPointsEarned(string points)
        {
            // An empty string is stored as null, which OnDraw treats as nothing to overlay;
            // PostInvalidate can be called from any thread.
            this.points = points.Length == 0 ? null : points;
            PostInvalidate();
        }
    }
}
