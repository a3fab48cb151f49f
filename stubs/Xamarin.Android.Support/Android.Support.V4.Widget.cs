// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.Widget (NestedScrollView).
namespace Android.Support.V4.Widget
{
    using System;
    using Android.Content;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    public class NestedScrollView : FrameLayout
    {
        IOnScrollChangeListener scrollChangeListener;

        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public NestedScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public new event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>
        /// Only stored here; Android stretches the child to the viewport's height when this is
        /// true.
        /// </summary>
        public bool FillViewport { get; set; }
        public bool SmoothScrollingEnabled { get; set; } = true;

        public void SetOnScrollChangeListener(IOnScrollChangeListener listener) => scrollChangeListener = listener;

        // The vertical range the content can move: its height beyond the viewport (0 until the host lays it out).
        int ScrollRange => ChildCount > 0 ? Math.Max(0, GetChildAt(0).Height - (Height - PaddingBottom - PaddingTop)) : 0;

        public void SmoothScrollBy(int dx, int dy) => SmoothScrollTo(ScrollX + dx, ScrollY + dy);
        /// <summary>
        /// Jumps straight to y clamped to 0..ScrollRange with no animation, where Android's
        /// NestedScrollView animates the scroll through its scroller.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, Math.Max(0, Math.Min(y, ScrollRange)));

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            scrollChangeListener?.OnScrollChange(this, l, t, oldl, oldt);
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, l, t, oldl, oldt));
        }

        public interface IOnScrollChangeListener : IJavaObject
        {
            void OnScrollChange(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY);
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v;
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }
            public NestedScrollView V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }
}
