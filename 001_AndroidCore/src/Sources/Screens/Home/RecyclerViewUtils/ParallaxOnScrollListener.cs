/*
 * A RecyclerView scroll listener that calls the given delegate on every scroll step with a
 * negative vertical delta; the delegate's bool result is discarded.
 */
using System;
using Android.Support.V7.Widget;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public class ParallaxOnScrollListener : RecyclerView.OnScrollListener
    {
        private readonly Func<bool> mScrollDownAction;

        public ParallaxOnScrollListener(Func<bool> scrollDownAction)
        {
            mScrollDownAction = scrollDownAction;
        }

        //overriden
        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);
            if (dy <= 0 && dy != 0)
                mScrollDownAction.Invoke();
        }
    }
}
