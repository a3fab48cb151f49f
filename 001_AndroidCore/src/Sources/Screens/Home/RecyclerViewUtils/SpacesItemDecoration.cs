/*
 * Spreads RecyclerView items across the parent's width in one of two ways. It either resizes each
 * item to an equal share of the parent width, or pads each fixed-width item on both sides so that
 * the row fills evenly.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public class SpacesItemDecoration : RecyclerView.ItemDecoration
    {
        private float mSpace;

        private readonly float itemWidth;

        private const int MinItemSpacingDp = 0;
        private readonly bool fillParent;

        public SpacesItemDecoration(float itemWidthPx)
        {
            mSpace = 0;
            itemWidth = itemWidthPx;
        }

        public SpacesItemDecoration(DisplayMetrics metrics, int itemWidthDp)
        {
            // An item width of -1 selects the equal-share mode; mSpace and itemWidth then stay at
            // zero.
            if (itemWidthDp == -1)
            {
                fillParent = true;
                return;
            }

            mSpace = TypedValue.ApplyDimension(ComplexUnitType.Dip, MinItemSpacingDp, metrics);
            itemWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, itemWidthDp, metrics);
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            if (fillParent)
            {
                var layoutParams = (RecyclerView.LayoutParams)view.LayoutParameters;
                // The measured width is split evenly among all items, and the offsets are left
                // untouched.
                layoutParams.Width = parent.MeasuredWidth / state.ItemCount;
                view.LayoutParameters = layoutParams;

                return;
            }

            if (state.ItemCount > 0)
            {
                var recycleViewWidth =
                    parent.MeasuredWidth - parent.PaddingRight - parent.PaddingLeft;

                // Half of each item's share of the leftover width goes on each side. For example,
                // 1000 px usable with 4 items of 200 px gives (1000 - 800) / 4 / 2 = 25 px. Max
                // keeps the largest gap seen so far, so the gap never shrinks and does not drop
                // below its start value when the items overflow.
                mSpace = System.Math.Max(mSpace, (recycleViewWidth - (itemWidth * state.ItemCount)) / state.ItemCount / 2);
            }

            outRect.Left = (int)mSpace;
            outRect.Right = (int)mSpace;
        }
    }
}
