/*
 * A horizontal bar of six sections in two halves of three, each half filled from its own progress
 * value in its own color. SetProgress stores both values and Update sets margins and fill for each
 * half; size changes rerun the update because widths depend on Width. Each section is a
 * SectionView that draws a base fill and a border in its half's color, and, unless empty, a strip
 * in that color covering its fraction of the width.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Java.Util;

namespace Android.Core.Sources.Widgets
{
    public class SectionedProgressBar : LinearLayout
    {

        /// <summary>
        /// These colors are read only when Init creates the sections, so setting them later does
        /// not recolor existing sections; the context-only constructor passes no attributes, so
        /// Init does not assign them.
        /// </summary>
        public Color BaseColor { get; set; }
        public Color ColorProgressLeft { get; set; }
        public Color ColorProgressRight { get; set; }
        /// <summary>
        /// Update splits ChildCount in half, so the first three sections follow the first progress
        /// value and the last three follow the second.
        /// </summary>
        private const int SectionsCount = 6;

        private double mProgress1;
        private double mProgress2;

        public SectionedProgressBar(Context context) : base(context)
        {
            Init();
        }

        public SectionedProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(attrs);
        }

        public SectionedProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(attrs);
        }

        public SectionedProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(attrs);
        }


        private void Init(IAttributeSet attrs = null)
        {

            if (attrs != null)
            {
                var a = Context.ObtainStyledAttributes(attrs, Resource.Styleable.SectionedProgressBar);
                if (a != null)
                {
                    try
                    {
                        // Each color falls back to a color resource when the attribute is absent;
                        // the typed array is recycled even if a read throws.
                        BaseColor = a.GetColor(Resource.Styleable.SectionedProgressBar_baseColor, ContextCompat.GetColor(Context, Resource.Color.white_bronze));
                        ColorProgressLeft = a.GetColor(Resource.Styleable.SectionedProgressBar_colorProgressLeft, ContextCompat.GetColor(Context, Resource.Color.green_light));
                        ColorProgressRight = a.GetColor(Resource.Styleable.SectionedProgressBar_colorProgressRight, ContextCompat.GetColor(Context, Resource.Color.blue));
                    }
                    finally
                    {
                        a.Recycle();
                    }
                }
            }

            Orientation = Orientation.Horizontal;
            SetBackgroundColor(Resources.GetColor(Resource.Color.transparent));
            SetClipChildren(false);
            // The six section weights of 0.9 add up to 5.4 against this sum of 6, so the sections
            // share nine tenths of the bar's free width.
            WeightSum = 6;
            SetupChilds();
        }

        private void SetupChilds()
        {
            for (int i = 0; i < SectionsCount; i++)
            {
                // Indexes 0 to 2 take the left color and 3 to 5 the right.
                Color color = i < 3 ? ColorProgressLeft : ColorProgressRight;
                SectionView sectionView = new SectionView(Context, BaseColor, color);
                LayoutParams layoutParams = new LayoutParams(0, LayoutParams.MatchParent) { Weight = 0.9f };
                sectionView.LayoutParameters = layoutParams;
                AddView(sectionView);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            UpdateBoth();
        }


        private void UpdateBoth()
        {
            Update(0);
            Update(1);
        }

        private void Update(int part)
        {
            // Width is 0 before the first layout, so nothing is updated; OnSizeChanged calls this
            // again once the size is known.
            if (Width == 0)
            {
                return;
            }

            int sectionWidth = Width / SectionsCount;
            // The gap is 5% of a section's width, with a minimum of 1 px. Example: Width 600 gives
            // sections of 100 and a gap of 5.
            double space = Java.Lang.Math.Max(1d, sectionWidth * 0.05);

            // Progress is a fraction of one half, so 1.0 covers all three of its sections.
            // Example: 0.5 becomes 1.5.
            double pl1 = mProgress1 * SectionsCount / 2d;
            double pl2 = mProgress2 * SectionsCount / 2d;

            int firstChildIndex = part == 0 ? 0 : ChildCount / 2;
            int lastChildIndex = part == 0 ? ChildCount / 2 : ChildCount;
            double partProgress = part == 0 ? pl1 : pl2;
            int previousCompletedSectionIndex = (int)Java.Lang.Math.Floor(partProgress);
            double currentProgressPart = partProgress - previousCompletedSectionIndex;
            // Example: 1.5 floors to 1 with 0.5 left over, so the half's section 0 is full,
            // section 1 half full and section 2 empty. Zero progress gives -1, which leaves every
            // section of the half empty.
            int childWithProgressPosition = partProgress > 0d ? firstChildIndex + previousCompletedSectionIndex : -1;

            for (int i = firstChildIndex; i < lastChildIndex; i++)
            {
                SectionView sectionView = (SectionView)GetChildAt(i);

                // The very first section gets 1, and the first section of the second half gets a
                // full gap to separate the halves; the others get half a gap, which is 2 px when
                // the gap is 5 because the cast truncates 2.5. The last section of the second half
                // gets no right margin.
                int leftSpace = i == 0 ? 1 : (int)(part == 1 && i == firstChildIndex ? space : space / (double)2);
                int rightSpace = (int)(part == 1 && i == lastChildIndex - 1 ? 0d : space / (double)2);

                SetMarginsForSection(sectionView, leftSpace, rightSpace);

                // Only the partly filled section gets a fraction; the others pass 0, which
                // DrawRect treats as full width, so IsEmpty decides whether they draw a strip.
                sectionView.SetFraction(i == childWithProgressPosition ? currentProgressPart : 0.0);
                // A section at the progress position with no remainder, as at exactly 1.0 or 2.0,
                // counts as empty. At 3.0 the position falls just past the half, so all three
                // sections fill.
                sectionView.IsEmpty = i > childWithProgressPosition || (i == childWithProgressPosition && currentProgressPart <= 0d);
                sectionView.Invalidate();
                Log.Debug("SectionedProgressBar", "## Child W: " + sectionView.MeasuredWidth + " (" + sectionView.Width + ")");
            }
        }

        private void SetMarginsForSection(SectionView sectionView, int leftSpace, int rightSpace)
        {

            var layoutParams = (LayoutParams)sectionView.LayoutParameters;
            // Left margins are doubled; with a gap of 5, the first section of the second half sits
            // 10 px from its neighbour, plus that neighbour's 2 px right margin.
            layoutParams.SetMargins(2 * leftSpace, 0, rightSpace, 0);
        }

        public void SetProgress(double progress1, double progress2)
        {
            mProgress1 = progress1;
            mProgress2 = progress2;

            UpdateBoth();
        }

        /// <summary>
        /// Don't add events handling. These method for internal use only!
        /// </summary>
        private class SectionView : View
        {
            private double mFraction;
            private readonly Paint mPaint = new Paint();
            private readonly Color mProgressColor;
            private readonly Color mBaseColor;

            /// <summary>
            /// Set by Update; when true, only the base layer and the border are drawn.
            /// </summary>
            public bool IsEmpty { private get; set; }

            public SectionView(Context context, Color baseColor, Color progressColor) : base(context)
            {
                mProgressColor = progressColor;
                mBaseColor = baseColor;
            }

            public void SetFraction(double p)
            {
                mFraction = p;
            }

            protected override void OnDraw(Canvas canvas)
            {
                mPaint.SetStyle(Paint.Style.Fill);
                
                // layer with white + light green border
                DrawUnderLayer(canvas);

                if (!IsEmpty)
                {
                    // dark green strip it this section is not empty
                    DrawStrip(canvas);
                }
            }

            private void DrawUnderLayer(Canvas canvas)
            {
                mPaint.Color = mBaseColor;
                DrawRect(canvas);

                mPaint.SetStyle(Paint.Style.Stroke);
                mPaint.Color = mProgressColor;
                DrawRect(canvas);
                // Resets the paint to fill, so that DrawStrip, which runs next, fills rather than
                // strokes.
                mPaint.SetStyle(Paint.Style.Fill);
            }

            private void DrawStrip(Canvas canvas)
            {
                mPaint.Color = mProgressColor;
                DrawRect(canvas, mFraction);
            }

            private void DrawRect(Canvas canvas, double fraction = 0.0)
            {
                // A zero fraction means full width. Example: Width 90 and fraction 0.5 draw 45 px,
                // and the rect leaves one pixel free at the top and bottom.
                double p = fraction > 0.0 ? Width * fraction : Width;
                Rect rect = new Rect(0, 1, (int)p, Height - 1);
                canvas.DrawRect(rect, mPaint);
            }
        }
    }
}
