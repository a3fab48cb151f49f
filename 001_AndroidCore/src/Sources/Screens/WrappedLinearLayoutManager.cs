/*
 * A LinearLayoutManager that catches the Java IndexOutOfBoundsException RecyclerView can throw
 * while laying out children. It writes a console line and returns, so that layout pass is left
 * unfinished instead of crashing.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;

namespace Android.Core.Sources.Screens
{
    class WrappedLinearLayoutManager : LinearLayoutManager
    {
        public WrappedLinearLayoutManager(Context context, int orientation, bool reverseLayout)
            : base(context, orientation, reverseLayout)
        {
        }

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            try
            {
                base.OnLayoutChildren(recycler, state);
            }
            catch (Java.Lang.IndexOutOfBoundsException)
            {
                Console.WriteLine("WrappedLinearLayoutManager a IOOBE in RecyclerView");
            }
        }
    }
}
