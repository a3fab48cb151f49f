/*
 * Linear layout manager that picks a snap target: the last visible item when scrolling forward,
 * otherwise the first visible one.
 */
using Android.Content;
using Android.Support.V7.Widget;

namespace Android.Core.Sources.Practice.Widgets
{
    public class SnappyLayoutManager : LinearLayoutManager, ISnappyLayoutManager
    {
        public SnappyLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { }

        public int FirstVisibleItem(bool forwardDirection)
        {
            if (forwardDirection)
                return FindLastVisibleItemPosition();
            return FindFirstVisibleItemPosition();
        }
    }
}
