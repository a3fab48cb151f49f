/*
 * Lays out draggable text snippets in wrapping rows inside a relative layout and reports taps to a
 * host callback. Each snippet becomes a ZigZagLinearLayout, and its measured text width drives the
 * row wrapping in DrawSnippet, which places views with RelativeLayout rules against sequential
 * ids. Drawing waits for the first global layout, because the wrapping needs the container width
 * recorded by OnMeasure or OnSizeChanged. A tap asks TryAddingSnippet: acceptance fades the
 * snippet out and disables it, and refusal shakes it in red. Enough move events start a platform
 * drag and hide the dragged snippet, which is tracked as SelectedView.
 */
using System;
using System.Collections.Generic;
using static SolvoVia.CoreFeedbackApi;
using Android.App;
using Android.Content;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace Android.Core.Sources.Practice.Widgets {
    public class SnippetContainerView : RelativeLayout {
        public class ZigZagLinearLayout : LinearLayout {
            private const int textPadding = 6;
            Snippet item;
            Context mContext;

            public TextView TextView { get; set; }
            public float SnippetWidth { get; set; }

            /// <summary>
            /// This can only be set: it switches the background between the wrong and start
            /// drawables, and the shake animation sets it back to false when it ends.
            /// </summary>
            public bool Red {
                set { SetBackgroundResource(value ? Resource.Drawable.snippet_wrong : Resource.Drawable.snippet_start); }
            }

            public Snippet Item {
                get { return item; }
                set {
                    item = value;
                    TextView.Text = item.text;

                    FontsUtil.SetDefinitionPracticeValueFontSize(TextView);

                    // This is the pixel width of the text in the current paint plus 6 on each
                    // side. It depends on the font size set just above, so setting the size has to
                    // come first.
                    SnippetWidth = TextView.Paint.MeasureText(item.text) + textPadding + textPadding;
                }
            }

            public ZigZagLinearLayout(Context context) : base(context) {
                Init(context);
            }

            public ZigZagLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) {
                Init(context);
            }

            public ZigZagLinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) {
                Init(context);
            }

            public ZigZagLinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) {
                Init(context);
            }

            private void Init(Context context) {
                mContext = context;
                LayoutInflater inflater = LayoutInflater.From(context);
                inflater.Inflate(Resource.Layout.drag_and_drop_item, this, true);

                TextView = FindViewById<TextView>(Resource.Id.valueTextView);

                TapWordController.MarkAsTapIgnored(TextView);
                FontsUtil.applyCustomFont(TextView, FontsUtil.BaufraDemibold);
            }
        }

        public EventHandler OnTouch { get; set; }
        private List<Snippet> items = new List<Snippet>();
        /// <summary>
        /// listIndex is the id given to the next snippet view and only ever grows. indexHeader is
        /// the id of the first view in the current row, used for AlignTop. indexBottom is the id of
        /// the view that the next row is placed Below.
        /// </summary>
        private int listIndex = 1;
        private int indexBottom = 1;
        private int indexHeader = 1;
        public const int LayoutOffset = 32;
        private const int LineMargin = 12;
        private const int ItemMargin = 4;
        private readonly int fullWordStartSpacing = 30;
        private readonly int snippetStartSpacing = 20;
        private LayoutInflater mInflater { get; set; }
        public ZigZagLinearLayout SelectedView { get; set; }
        private ViewTreeObserver mViewTreeObserber { get; set; }
        /// <summary>
        /// This is set on the first global layout. Until then DrawSnippet returns without adding
        /// views, so snippets added earlier are drawn only when that layout pass arrives.
        /// </summary>
        private bool mInitialized;
        private int layoutWidth { get; set; }
        public Func<Snippet, bool> TryAddingSnippet { get; set; }

        long animationDuration = 100;

        public SnippetContainerView(Context ctx) : base(ctx) {
            Initialize(ctx, null, 0);
        }

        public SnippetContainerView(Context ctx, IAttributeSet attrs) : base(ctx, attrs) {
            Initialize(ctx, attrs, 0);
        }

        public SnippetContainerView(Context ctx, IAttributeSet attrs, int defStyle) : base(ctx, attrs, defStyle) {
            Initialize(ctx, attrs, defStyle);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
            base.OnSizeChanged(w, h, oldw, oldh);
            layoutWidth = w;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            if (MeasuredWidth > 0) {
                layoutWidth = MeasuredWidth;
            }
        }

        private void Initialize(Context ctx, IAttributeSet attrs, int defStyle) {
            mInflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            mViewTreeObserber = ViewTreeObserver;
            mViewTreeObserber.GlobalLayout += (a, b) => {
                if (!mInitialized) {
                    mInitialized = true;
                    DrawSnippet();
                }
            };
        }

        private void DrawSnippet() {
            if (mInitialized == false) {
                return;
            }
            var containerMargin = 6;
            // Each row starts with 70 units already counted (64 plus the 6 margin), and the same
            // 70 is converted from dp as spare room when the wrap is checked.
            var indentBetweenSnippets = 64 + containerMargin;
            float length = indentBetweenSnippets;
            string previousItemText = null;
            for (var i = 0; i < items.Count; i++) {
                var item = items[i];
                var containerLayout = new ZigZagLinearLayout(Context) {
                    Id = listIndex,
                    Item = item,
                    Red = false
                };

                AssignDragToSnippet(containerLayout, item);
                var minSnippetLength = indentBetweenSnippets;

                RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) {
                    BottomMargin = LineMargin,
                    RightMargin = item.type == SnippetType.FULL_WORD || item.type == SnippetType.END ? fullWordStartSpacing : snippetStartSpacing
                };

                // A snippet wraps when the used length, its own width and the converted spare room
                // plus right margin together reach the container width. For example, with a 1000px
                // container at density 2, 400 used, a 200px snippet and a margin of 20, the check
                // is 1000 <= 400 + 200 + 180 = 780. That is false, so the snippet stays on the
                // row.
                if (layoutWidth <= length + containerLayout.SnippetWidth + Utils.Utils.DpToPx(Application.Context, minSnippetLength + layoutParams.RightMargin)) {
                    // A wrapped view goes below the current anchor and resets the length, and it
                    // becomes both the head and the Below anchor of the new row.
                    layoutParams.AddRule(LayoutRules.Below, indexBottom);
                    length = indentBetweenSnippets;

                    indexBottom = listIndex;
                    indexHeader = listIndex;
                } else {
                    layoutParams.AddRule(LayoutRules.AlignTop, indexHeader);

                    // The view whose id equals indexHeader gets no RightOf rule, so it sits at the
                    // left edge. Each later view in the row is chained to the previous id and adds
                    // its right margin to the length.
                    if (listIndex != indexHeader) {
                        layoutParams.AddRule(LayoutRules.RightOf, listIndex - 1);
                        length += layoutParams.RightMargin;
                        if (GetTextSizeWidth(previousItemText) < GetTextSizeWidth(item.text)) {
                            indexBottom = listIndex;
                        }
                    }
                }

                length += containerLayout.SnippetWidth;

                AddView(containerLayout, layoutParams);

                previousItemText = item.text;
                listIndex++;
            }
        }

        /// <summary>
        /// Measures text bounds with a temporary TextView; null is first replaced by an empty
        /// string, so it measures like empty text.
        /// </summary>
        float GetTextSizeWidth(string text) {
            if (string.IsNullOrEmpty(text)) {
                text = string.Empty;
            }
            var textView = new TextView(Context);
            textView.TextSize = Resource.Dimension.base20_text;
            var textBounds = new Rect();
            textView.Paint.GetTextBounds(text, 0, text.Length, textBounds);

            return textBounds.Width();
        }

        private void AssignDragToSnippet(ZigZagLinearLayout containerLayout, Snippet item) {
            var minTouchesForDrag = 10;
            var moveCount = 0;

            // Down resets the counter and Up is handled as a tap. The 11th Move after a Down
            // starts a drag and sets the counter back to zero.
            containerLayout.Touch += (s, e) => {
                if (e.Event.Action == MotionEventActions.Down) {
                    moveCount = 0;
                } else if (e.Event.Action == MotionEventActions.Up) {
                    OnTap(item, containerLayout);
                } else if (e.Event.Action == MotionEventActions.Move) {
                    if (++moveCount > minTouchesForDrag) {
                        containerLayout.StartDrag(null, new DragShadowBuilder(containerLayout), null, 0);
                        moveCount = 0;
                        // Before the new snippet is hidden for dragging, the previously dragged
                        // one is shown again, unless it was disabled by an accepted tap or by
                        // SetItemDisabled.
                        if (SelectedView != null && SelectedView.Enabled)
                            SelectedView.Visibility = ViewStates.Visible;
                        SelectedView = containerLayout;
                        SelectedView.Visibility = ViewStates.Invisible;
                    }
                }
            };
        }

        private void OnTap(Snippet item, ZigZagLinearLayout containerLayout) {
            // TryAddingSnippet is invoked without a null check, so it has to be set before any
            // tap; its result decides between the fade-out and the shake.
            if (TryAddingSnippet.Invoke(item)) {
                AlphaAnimation alphaAnimation = new AlphaAnimation(1.0f, 0.0f) {
                    Duration = animationDuration
                };
                alphaAnimation.AnimationEnd += (sender, e) => {
                    containerLayout.Visibility = ViewStates.Invisible;
                };
                containerLayout.StartAnimation(alphaAnimation);
                // The view is disabled at once, while the 100 ms fade is still running, so
                // SetItemVisible and the drag code already treat it as used.
                containerLayout.Enabled = false;
            } else {
                containerLayout.Visibility = ViewStates.Visible;
                SetWrongAnswer(containerLayout);
            }
        }

        /// <summary>
        /// With an index, that child is shown or hidden directly. Without one, only SelectedView is
        /// affected, and it stays hidden once it is disabled.
        /// </summary>
        public void SetItemVisible(bool visible = true, int index = -1) {
            if (index >= 0) {
                GetChildAt(index).Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
            } else if (SelectedView != null) {
                var show = SelectedView.Enabled && visible;
                SelectedView.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        public void SetWrongAnswer(ZigZagLinearLayout zigZagLinearLayout) {
            zigZagLinearLayout.Red = true;

            zigZagLinearLayout.Invalidate();

            Android.Views.Animations.Animation animation = AnimationUtils.LoadAnimation(zigZagLinearLayout.Context, Resource.Animation.button_shake);
            // With FillAfter off, the view returns to its resting place after the shake, and the
            // end handler restores the start background.
            animation.FillAfter = false;
            animation.AnimationEnd += (object sender, Android.Views.Animations.Animation.AnimationEndEventArgs e) => {
                zigZagLinearLayout.Red = false;
                zigZagLinearLayout.Invalidate();
            };

            zigZagLinearLayout.StartAnimation(animation);
        }

        public void SetItemDisabled() {
            if (SelectedView != null) {
                SelectedView.Enabled = false;
                SelectedView.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// A null list leaves the current snippets in place. Otherwise the old views are removed
        /// and the snippets are drawn again, and the list kept at the end is the caller's own
        /// instance, so a later RemoveAll also clears it.
        /// </summary>
        public void AddSnippets(List<Snippet> syllables) {
            if (syllables == null) {
                return;
            }
            items = new List<Snippet>();
            foreach (var insertedSyllable in syllables) {
                items.Add(insertedSyllable);
            }
            RemoveAll();
            DrawSnippet();
            RemoveAll();
            items = syllables;
            DrawSnippet();
            Invalidate();
        }

        public void SetAllSnippetsVisible() {
            for (int i = 0; i < ChildCount; i++) {
                GetChildAt(i).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// This clears the snippet list as well as the views. listIndex and the row anchors are not
        /// reset, so views added later continue the id sequence.
        /// </summary>
        public void RemoveAll() {
            items.Clear();
            RemoveAllViews();
        }
    }
}
