/*
 * A RelativeLayout that, when clipping is on, limits its drawing to its own width and to its
 * height plus an offset. setClipY changes that offset and redraws, so the visible area below the
 * layout can grow or shrink.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public class CustomRelativeWrapper : RelativeLayout
    {
        private int mOffset;
        private bool mShouldClip;

        public CustomRelativeWrapper(Context context, bool shouldClick) : base(context)
        {
            mShouldClip = shouldClick;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            if (mShouldClip)
                canvas.ClipRect(0, 0, Right - Left, Bottom - Top + mOffset);

            base.DispatchDraw(canvas);
        }

        public void setClipY(int offset)
        {
            mOffset = offset;
            this.Invalidate();
        }
    }
}
