/*
 * Draws 1-pixel gaps between grid cells by giving each item a right and bottom offset, except at
 * the end of a row or in the last row.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace Android.Core
{
    class ChatTopicItemDecoration : RecyclerView.ItemDecoration
    {
        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var itemCount = parent.GetAdapter().ItemCount;
            // One-based, so with a column count of 3, position 3 is last in its row because 3 % 3
            // == 0.
            var position = parent.GetChildAdapterPosition(view) + 1;
            var isInLastRow = itemCount - position < ChatTopicFrg.ColumnCount;
            var isLastInRow = position % ChatTopicFrg.ColumnCount == 0 || position == itemCount;

            outRect.Right = isLastInRow ? 0 : 1;
            outRect.Bottom = isInLastRow ? 0 : 1;
        }
    }
}
