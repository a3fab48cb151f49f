using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Core.Sources.Practice.Widgets
{
    /// <summary>
    /// Represents a linear layour with square dimensions
    /// </summary>
    public class SquaredLayout : LinearLayout
    {
        public SquaredLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Makes a square from the provided width and height spec
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // The smaller measured side is used, so the layout never grows past what the parent
            // measured.
            var size = MeasuredWidth >= MeasuredHeight ? MeasuredHeight : MeasuredWidth;
            SetMeasuredDimension(size, size);
        }
    }
}
