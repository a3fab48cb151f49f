/*
 * A radio button drawn as a text segment. The circle and background are removed, and OnDraw paints
 * its own background, a centered label and a light grey outline. A checked button gets a tinted
 * fill; an unchecked one stays transparent, or, when InactiveButtonText is set, gets a stroked
 * frame and that text color. OnSizeChanged supplies the horizontal center used to place the label.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Widgets
{
    public class SegmentedControlButton : RadioButton
    {

        /// <summary>
        /// Static, so setFontSize changes the size for every instance, not just the one it is
        /// called on.
        /// </summary>
        private static float TEXT_SIZE = 16f;
        private float mX;
        private Context context;
        private Color textColor;
        private Color colorCheckedBackground;

        public Color? InactiveButtonText { get; set; }

        /// <summary>
        /// Setting the text color also sets the checked background to the same color at alpha 32 of
        /// 255, replacing any earlier ColorBackground; to keep a different fill, set
        /// ColorBackground afterwards.
        /// </summary>
        public Color ColorText
        {
            get { return textColor; }
            set
            {
                textColor = value;
                colorCheckedBackground = textColor;
                colorCheckedBackground.A = 32;
            }
        }

        public Color ColorBackground
        {
            set { colorCheckedBackground = value; }
        }

        public SegmentedControlButton(Context context) : base(context)
        {
            this.context = context;
            Init();
        }

        public SegmentedControlButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.context = context;
            Init();
        }

        public SegmentedControlButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.context = context;
            Init();
        }



        private void Init()
        {
            Gravity = GravityFlags.Center;

            // Remove radio button graphics (the circle)
            SetButtonDrawable(null);

            Background = null;

            RequestLayout();
        }

        public void setFontSize(float s)
        {
            // Stores 70% of the given size, which is read at the next draw. Example: 20 becomes
            // 14.
            TEXT_SIZE = s * 0.7f;
        }

        protected override void OnDraw(Canvas canvas)
        {
            string Text = base.Text;

            Paint textPaint = new Paint();
            textPaint.AntiAlias = true;
            // Measured with the paint's default text size, before TextSize is set, so the vertical
            // offset below does not follow TEXT_SIZE.
            float textWidth = textPaint.MeasureText("x");
            float density = context.Resources.DisplayMetrics.Density;
            // Converts dp to px with rounding. Example: 16 at density 2.0 gives 32.5, which
            // becomes 32.
            float scaledSizePx = (int)(TEXT_SIZE * density + 0.5f);
            textPaint.TextSize = scaledSizePx;
            textPaint.TextAlign = Android.Graphics.Paint.Align.Center;

            textPaint.Color = textColor;
            textPaint.SetTypeface(FontsUtil.BaufraMedium);

            //draw background
            if (Checked || InactiveButtonText == null)
            {
                // Used when the button is checked, or when no InactiveButtonText is set; an
                // unchecked button then gets a transparent fill.
                var drawable = new GradientDrawable();
                Color backgroundColor = Checked ? colorCheckedBackground : Color.Transparent;
                drawable.SetColor((int)backgroundColor);

                drawable.SetBounds(0, 0, Width, Height);
                drawable.Draw(canvas);
            }
            else
            {
                //Reverse coloring - only stroke
                Paint strokePaint = new Paint();
                // Unchecked with InactiveButtonText set: a 3 px frame in the checked background
                // color, and the label switches to the inactive text color.
                strokePaint.Color = colorCheckedBackground;
                strokePaint.StrokeWidth = 3;
                strokePaint.SetStyle(Android.Graphics.Paint.Style.Stroke);

                canvas.DrawRect(0, 0, Width, Height, strokePaint);
                textPaint.Color = InactiveButtonText.Value;
            }

            // Height / 2 is integer division, done before the offset is added.
            float y = Height / 2 + textWidth * density;

            canvas.DrawText(Text, mX, y, textPaint);

            // The outline is drawn last, on top of both background styles.
            var contourPaint = new Paint() { Color = Color.LightGray };
            contourPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            var bounds = new Rect(0, 0, Width, Height);
            canvas.DrawRect(bounds, contourPaint);
        }

        protected override void OnSizeChanged(int w, int h, int ow, int oh)
        {
            base.OnSizeChanged(w, h, ow, oh);
            // Together with center alignment in OnDraw, this centers the label horizontally.
            mX = w * 0.5f;
        }
    }
}
