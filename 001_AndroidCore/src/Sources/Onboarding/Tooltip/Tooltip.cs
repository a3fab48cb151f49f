using System;
using Android.Content;
using Android.Core.Sources.Utils.Extension;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Android.Core.Sources.Onboarding.Tooltip
{
    /// <summary>
    /// A popup next to an anchor with an ArrowDrawable pointing at it. The anchor is a view, or a
    /// rectangle in screen coordinates inside a root view. A modal tooltip also lays an OverlayView
    /// over the root view that dims everything but the anchor. A tap outside dismisses it, a tap
    /// inside too unless mDismissOnInsideTouch was cleared, and the OnDismissListener learns whether
    /// the user closed it.
    /// </summary>
    public class Tooltip
    {
        public interface OnDismissListener
        {
            void onDismiss(bool dismissedByUser, Tooltip tooltip);
        }

        // Sizes in dp, turned into pixels with the screen density.
        private const float MarginDp = 4;
        private const float PaddingDp = 10;
        private const float ArrowWidthDp = 16;
        private const float ArrowHeightDp = 8;

        private readonly Context mContext;
        private readonly ViewGroup mRootView;
        private readonly RectF mAnchorRect;
        private readonly GravityFlags mGravity;
        private readonly bool mModal;
        private readonly bool mDismissOnInsideTouch;
        private readonly int mArrowColor;
        private readonly OnDismissListener mOnDismissListener;

        private readonly PopupWindow mPopupWindow;
        private readonly LinearLayout mContentLayout;
        private readonly View mContentView;
        private readonly View mArrowView;
        private readonly int mMaxWidth;
        private readonly float mMargin;
        private readonly int mArrowWidth;
        private readonly int mArrowHeight;

        private OverlayView mOverlay;
        private bool mShowPending;
        private bool mDismissed;
        /// <summary>
        /// Stays true unless dismiss(false) closes the tooltip, so a dismissal by the system (a tap
        /// outside) counts as the user's.
        /// </summary>
        private bool mDismissedByUser = true;

        /// <summary>
        /// The view the tooltip points at; null when it points at an anchor rectangle only.
        /// </summary>
        public View mAnchorView;

        private Tooltip(Builder builder)
        {
            mContext = builder.mContext;
            mAnchorView = builder.mAnchorView;
            mRootView = builder.mRootView ?? (ViewGroup)builder.mAnchorView.RootView;
            mAnchorRect = builder.mAnchorRect;
            mGravity = builder.mGravity;
            mModal = builder.mModal;
            mDismissOnInsideTouch = builder.mDismissOnInsideTouch;
            mOnDismissListener = builder.mOnDismissListener;

            mMargin = TooltipUtils.pxFromDp(MarginDp);
            mArrowWidth = (int)TooltipUtils.pxFromDp(ArrowWidthDp);
            mArrowHeight = (int)TooltipUtils.pxFromDp(ArrowHeightDp);
            // Without a maximum the tooltip may take the screen's width less a margin on each side.
            mMaxWidth = builder.mMaxWidth > 0
                ? builder.mMaxWidth
                : mContext.Resources.DisplayMetrics.WidthPixels - (int)(2 * mMargin);

            var defaultColor = TooltipUtils.getColor(mContext, Resource.Color.primary_blue);
            mArrowColor = builder.mArrowColor ?? defaultColor;
            mContentView = builder.mContentView ?? CreateDefaultContentView(new Color(defaultColor));
            var textView = builder.mContentView == null
                ? (TextView)mContentView
                : mContentView.FindViewById<TextView>(builder.mTextViewId);
            textView.Text = builder.mText;
            if (builder.mTypeface != null)
            {
                textView.Typeface = builder.mTypeface;
            }

            mArrowView = new View(mContext);
            mContentLayout = new LinearLayout(mContext);
            if (mDismissOnInsideTouch)
            {
                mContentLayout.Click += (sender, args) => dismiss(true);
            }

            mPopupWindow = new PopupWindow(mContentLayout, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // A background is what lets the popup close itself on a touch outside it.
            mPopupWindow.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            mPopupWindow.OutsideTouchable = true;
            // A modal tooltip takes the keys too, so Back closes it.
            mPopupWindow.Focusable = mModal;
            mPopupWindow.DismissEvent += (sender, args) => OnPopupDismissed();
        }

        /// <summary>
        /// A rounded bubble in the default colour with white text, used when no content view was
        /// given.
        /// </summary>
        private View CreateDefaultContentView(Color background)
        {
            var padding = (int)TooltipUtils.pxFromDp(PaddingDp);
            var textView = new TextView(mContext);
            textView.SetPadding(padding, padding, padding, padding);
            textView.SetTextColor(Color.White);
            textView.Background = new GradientDrawable().AddBackgroundColor(background).AddCornerRadius();
            return textView;
        }

        /// <summary>
        /// Shows the tooltip once the root view has run its pending work, so the root has a window
        /// and a size by then. A dismiss before that cancels the showing.
        /// </summary>
        public void show()
        {
            if (mShowPending || mDismissed || mPopupWindow.IsShowing)
            {
                return;
            }

            mShowPending = true;
            mRootView.Post(new Action(() =>
            {
                mShowPending = false;
                if (mDismissed)
                {
                    return;
                }

                if (mModal)
                {
                    AddOverlay();
                }
                var location = ArrangeContent();
                mPopupWindow.ShowAtLocation(mRootView, GravityFlags.NoGravity, location.X, location.Y);
            }));
        }

        public bool isShowing()
        {
            return !mDismissed && (mShowPending || mPopupWindow.IsShowing);
        }

        /// <summary>
        /// Closes the tooltip and tells the listener, once; later calls do nothing.
        /// </summary>
        public void dismiss(bool dismissedByUser)
        {
            if (mDismissed)
            {
                return;
            }

            mDismissedByUser = dismissedByUser;
            if (mPopupWindow.IsShowing)
            {
                // DismissEvent finishes the work in OnPopupDismissed.
                mPopupWindow.Dismiss();
            }
            else
            {
                OnPopupDismissed();
            }
        }

        /// <summary>
        /// Points an open tooltip at another view, for example a recycled row that now shows the
        /// same item; the overlay's hole moves with it.
        /// </summary>
        public void updateAnchorView(View anchorView)
        {
            mAnchorView = anchorView;
            if (mDismissed || !mPopupWindow.IsShowing)
            {
                return;
            }

            if (mModal)
            {
                RemoveOverlay();
                AddOverlay();
            }
            var location = ArrangeContent();
            mPopupWindow.Update(location.X, location.Y, mPopupWindow.Width, mPopupWindow.Height);
        }

        private void OnPopupDismissed()
        {
            if (mDismissed)
            {
                return;
            }

            mDismissed = true;
            RemoveOverlay();
            mOnDismissListener?.onDismiss(mDismissedByUser, this);
        }

        private void AddOverlay()
        {
            mOverlay = new OverlayView(mContext, AnchorRectInWindow());
            // The overlay takes every tap outside the popup, so nothing underneath reacts while a
            // modal tooltip is open.
            mOverlay.Click += (sender, args) => dismiss(true);
            mRootView.AddView(mOverlay, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        private void RemoveOverlay()
        {
            if (mOverlay != null)
            {
                mRootView.RemoveView(mOverlay);
                mOverlay = null;
            }
        }

        /// <summary>
        /// The anchor rectangle wins over the anchor view, because it marks the exact spot inside
        /// the view.
        /// </summary>
        private RectF AnchorRectOnScreen()
        {
            return mAnchorRect ?? TooltipUtils.calcRectOnScreen(mAnchorView);
        }

        /// <summary>
        /// The anchor in window coordinates, as OverlayView wants it: the screen rectangle moved by
        /// the distance between the root's place in its window and on the screen.
        /// </summary>
        private RectF AnchorRectInWindow()
        {
            var onScreen = new int[2];
            var inWindow = new int[2];
            mRootView.GetLocationOnScreen(onScreen);
            mRootView.GetLocationInWindow(inWindow);
            var rect = AnchorRectOnScreen();
            float dx = inWindow[0] - onScreen[0];
            float dy = inWindow[1] - onScreen[1];
            return new RectF(rect.Left + dx, rect.Top + dy, rect.Right + dx, rect.Bottom + dy);
        }

        /// <summary>
        /// Without a side given (any gravity but Top, Bottom, Left, Right, Start, End) the tooltip
        /// goes below the anchor when there is at least as much room below as above, else above.
        /// </summary>
        private GravityFlags ResolveGravity(RectF anchor, RectF root)
        {
            switch (mGravity)
            {
                case GravityFlags.Top:
                case GravityFlags.Bottom:
                case GravityFlags.Left:
                case GravityFlags.Right:
                    return mGravity;
                case GravityFlags.Start:
                    return GravityFlags.Left;
                case GravityFlags.End:
                    return GravityFlags.Right;
                default:
                    return root.Bottom - anchor.Bottom >= anchor.Top - root.Top ? GravityFlags.Bottom : GravityFlags.Top;
            }
        }

        /// <summary>
        /// Puts the content and the arrow in order for the side the tooltip takes, measures them and
        /// returns the popup's top-left corner on the screen, kept inside the root view. The arrow
        /// is moved along the bubble to stay in line with the anchor's centre.
        /// </summary>
        private Point ArrangeContent()
        {
            var anchor = AnchorRectOnScreen();
            var root = TooltipUtils.calcRectOnScreen(mRootView);
            var gravity = ResolveGravity(anchor, root);
            var vertical = gravity == GravityFlags.Top || gravity == GravityFlags.Bottom;

            // ArrowDrawable puts the tip at the bottom for Top and at the top for Bottom, and at
            // the named side for Left and Right, so a tooltip on the left needs a Right arrow.
            GravityFlags arrowDirection;
            switch (gravity)
            {
                case GravityFlags.Left:
                    arrowDirection = GravityFlags.Right;
                    break;
                case GravityFlags.Right:
                    arrowDirection = GravityFlags.Left;
                    break;
                default:
                    arrowDirection = gravity;
                    break;
            }
            mArrowView.Background = new ArrowDrawable(mArrowColor, arrowDirection);

            var arrowParams = vertical
                ? new LinearLayout.LayoutParams(mArrowWidth, mArrowHeight)
                : new LinearLayout.LayoutParams(mArrowHeight, mArrowWidth);
            var contentParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            mContentLayout.RemoveAllViews();
            mContentLayout.Orientation = vertical ? Orientation.Vertical : Orientation.Horizontal;
            // The arrow sits between the bubble and the anchor.
            if (gravity == GravityFlags.Top || gravity == GravityFlags.Left)
            {
                mContentLayout.AddView(mContentView, contentParams);
                mContentLayout.AddView(mArrowView, arrowParams);
            }
            else
            {
                mContentLayout.AddView(mArrowView, arrowParams);
                mContentLayout.AddView(mContentView, contentParams);
            }

            mContentLayout.Measure(
                View.MeasureSpec.MakeMeasureSpec(mMaxWidth, MeasureSpecMode.AtMost),
                View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
            var width = mContentLayout.MeasuredWidth;
            var height = mContentLayout.MeasuredHeight;
            mPopupWindow.Width = width;
            mPopupWindow.Height = height;

            var anchorCenterX = (anchor.Left + anchor.Right) / 2;
            var anchorCenterY = (anchor.Top + anchor.Bottom) / 2;
            float x, y;
            switch (gravity)
            {
                case GravityFlags.Top:
                    x = anchorCenterX - width / 2f;
                    y = anchor.Top - height - mMargin;
                    break;
                case GravityFlags.Bottom:
                    x = anchorCenterX - width / 2f;
                    y = anchor.Bottom + mMargin;
                    break;
                case GravityFlags.Left:
                    x = anchor.Left - width - mMargin;
                    y = anchorCenterY - height / 2f;
                    break;
                default:
                    x = anchor.Right + mMargin;
                    y = anchorCenterY - height / 2f;
                    break;
            }
            x = Clamp(x, root.Left, root.Right - width);
            y = Clamp(y, root.Top, root.Bottom - height);

            if (vertical)
            {
                arrowParams.LeftMargin = (int)Clamp(anchorCenterX - x - mArrowWidth / 2f, 0, width - mArrowWidth);
            }
            else
            {
                arrowParams.TopMargin = (int)Clamp(anchorCenterY - y - mArrowWidth / 2f, 0, height - mArrowWidth);
            }
            mArrowView.LayoutParameters = arrowParams;

            return new Point((int)x, (int)y);
        }

        /// <summary>
        /// Keeps value within min and max; when the range is empty (max below min) min wins.
        /// </summary>
        private static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Collects the tooltip's settings. An anchor view or a root view must be given; with only a
        /// root view, anchorRect says where the anchor is.
        /// </summary>
        public class Builder
        {
            internal readonly Context mContext;
            internal View mAnchorView;
            internal ViewGroup mRootView;
            internal RectF mAnchorRect;
            internal string mText = "";
            internal Typeface mTypeface;
            internal int mMaxWidth;
            internal GravityFlags mGravity = GravityFlags.NoGravity;
            internal bool mModal;
            internal int? mArrowColor;
            internal View mContentView;
            internal int mTextViewId;

            /// <summary>
            /// When false, taps inside the tooltip leave it open, so its own content can react.
            /// </summary>
            public bool mDismissOnInsideTouch = true;
            public OnDismissListener mOnDismissListener;

            public Builder(Context context)
            {
                mContext = context;
            }

            public Builder anchorView(View anchorView)
            {
                mAnchorView = anchorView;
                return this;
            }

            public Builder rootView(ViewGroup rootView)
            {
                mRootView = rootView;
                return this;
            }

            /// <summary>
            /// The anchor in screen coordinates.
            /// </summary>
            public Builder anchorRect(RectF anchorRect)
            {
                mAnchorRect = anchorRect;
                return this;
            }

            public Builder text(string text)
            {
                mText = text;
                return this;
            }

            public Builder typeface(Typeface typeface)
            {
                mTypeface = typeface;
                return this;
            }

            /// <summary>
            /// The widest the tooltip may be, from a dimension resource.
            /// </summary>
            public Builder maxWidth(int maxWidthRes)
            {
                mMaxWidth = (int)mContext.Resources.GetDimension(maxWidthRes);
                return this;
            }

            /// <summary>
            /// The side of the anchor the tooltip takes: Top, Bottom, Left, Right, Start or End; any
            /// other value lets the room around the anchor decide between above and below.
            /// </summary>
            public Builder gravity(GravityFlags gravity)
            {
                mGravity = gravity;
                return this;
            }

            public Builder modal(bool modal)
            {
                mModal = modal;
                return this;
            }

            public Builder ArrowColor(int arrowColorRes)
            {
                mArrowColor = TooltipUtils.getColor(mContext, arrowColorRes);
                return this;
            }

            /// <summary>
            /// Shows contentView instead of the default bubble; the text goes into its TextView
            /// with the id textViewId.
            /// </summary>
            public Builder contentView(View contentView, int textViewId)
            {
                mContentView = contentView;
                mTextViewId = textViewId;
                return this;
            }

            public Builder onDismissListener(OnDismissListener listener)
            {
                mOnDismissListener = listener;
                return this;
            }

            public Tooltip build()
            {
                if (mAnchorView == null && mRootView == null)
                {
                    throw new InvalidOperationException("A tooltip needs an anchor view or a root view.");
                }
                return new Tooltip(this);
            }
        }
    }
}
