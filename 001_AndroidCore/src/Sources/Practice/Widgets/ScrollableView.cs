/*
 * A NestedScrollView that reports two things to listeners. Through SizeChanged it reports whether
 * content can still scroll down, after every layout, measure, resize or descendant invalidation.
 * Through Scrolled it reports which way a scroll button should point. InitScroll must be called to
 * hook the scroll listener and publish the first state. Scroll then moves down or back to the top
 * depending on the last state.
 */
using System;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Mobile.Core.ViewModel.Practice;

namespace Android.Core.Sources.Practice.Widgets
{
    public class ScrollableView : NestedScrollView
    {
        /// <summary>
        /// Receives Down or Up after scrolling. None is sent only from InitScroll, when there is
        /// nothing below.
        /// </summary>
        public Action<PracticeViewModel.ScrollButtonState> Scrolled { get; set; }
        public Action<bool> SizeChanged;
        PracticeViewModel.ScrollButtonState scrollState;

        public ScrollableView(Context context) : base(context)
        {
        }

        public ScrollableView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollableView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // True only when there is more content below and the view has a non-zero height, so a
            // view that has not been laid out reports false.
            SizeChanged?.Invoke(CanScrollVertically(1) && Height > 0);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            SizeChanged?.Invoke(CanScrollVertically(1) && Height > 0);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            SizeChanged?.Invoke(CanScrollVertically(1) && Height > 0);
        }

        /// <summary>
        /// Runs whenever any descendant invalidates, so listeners can receive the same value many
        /// times in a row.
        /// </summary>
        public override void OnDescendantInvalidated(View child, View target)
        {
            base.OnDescendantInvalidated(child, target);
            SizeChanged?.Invoke(CanScrollVertically(1) && Height > 0);
        }

        /// <summary>
        /// Unsubscribing first means repeated calls still leave exactly one handler attached.
        /// </summary>
        public void InitScroll()
        {
            ScrollChange -= NestedScrollView_ScrollChange;
            ScrollChange += NestedScrollView_ScrollChange;
            scrollState = CanScrollVertically(1) ? PracticeViewModel.ScrollButtonState.Down : PracticeViewModel.ScrollButtonState.None;
            Scrolled?.Invoke(scrollState);
        }

        /// <summary>
        /// Down scrolls to y = Height, one view height from the top, limited to the scroll range.
        /// Up or None scrolls back to the top.
        /// </summary>
        public void Scroll()
        {
            if (scrollState == PracticeViewModel.ScrollButtonState.Down)
            {
                SmoothScrollTo(0, Height);
                return;
            }
            SmoothScrollTo(0, 0);
        }

        /// <summary>
        /// Moving up (old Y greater than new Y) sets Down, because content lies below again. Any
        /// other change, including no movement, sets Up. Example: going from 300 to 120 gives Down.
        /// </summary>
        void NestedScrollView_ScrollChange(object sender, NestedScrollView.ScrollChangeEventArgs e)
        {
            scrollState = (e.OldScrollY > e.ScrollY) ? PracticeViewModel.ScrollButtonState.Down : PracticeViewModel.ScrollButtonState.Up;
            Scrolled?.Invoke(scrollState);
        }

    }
}
