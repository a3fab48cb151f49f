/*
 * RecyclerView that snaps to an item when a touch ends. It tracks the swipe direction from raw X
 * positions, and on release asks an ISnappyLayoutManager for a target position and smooth-scrolls
 * there.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Platform = Android.Support.V7.Widget.RecyclerView;

namespace Android.Core.Sources.Practice.Widgets
{
    public class SnappingRecyclerView : Platform
    {
        int mPrevX;
        bool mForwardDirection = true;

        public SnappingRecyclerView(Context context) : base(context) {}

        public SnappingRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) {}

        public override bool OnTouchEvent(MotionEvent e)
        {
            var ret = base.OnTouchEvent(e);

            // Forward means the finger moved left since the last event. An mPrevX of 0 marks that
            // no earlier sample exists, and it is reset after each release.
            if (e.Action == MotionEventActions.Move && mPrevX != 0)
                mForwardDirection = mPrevX > e.RawX;
            mPrevX = (int) e.RawX;

            if (GetLayoutManager() is ISnappyLayoutManager snapping && e.Action == MotionEventActions.Up )
            {
                var endScrollPosition = snapping.FirstVisibleItem(mForwardDirection);
                SmoothScrollToPosition(endScrollPosition);
                mPrevX = 0;
            }
            return ret;
        }
    }
}
