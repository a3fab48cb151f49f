// Stand-in for the Xamarin.Android support libraries: Android.Support.Design.Widget (TabLayout, AppBarLayout,
// CoordinatorLayout, Snackbar). TabLayout holds its tabs, shows each as a tappable tab view (icon and text, or the tab's
// custom view) in a strip and tells its listeners of selections; Snackbar.Show writes its text to the log.
namespace Android.Support.Design.Widget
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Android.Support.V4.View;

    public class TabLayout : HorizontalScrollView
    {
        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;
        public const int GravityFill = 0;
        public const int GravityCenter = 1;

        readonly List<Tab> tabs = new List<Tab>();
        readonly List<IOnTabSelectedListener> selectedListeners = new List<IOnTabSelectedListener>();
        readonly LinearLayout strip;
        IOnTabSelectedListener selectedListener;
        Tab selectedTab;

        public TabLayout(Context context) : this(context, null) { }
        public TabLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // The strip is a plain row of tab views with no selection indicator, while Android's
            // TabLayout draws one under the selected tab.
            strip = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddView(strip, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;

        /// <summary>
        /// Mode and gravity are only stored and nothing reads them, whereas Android's setTabMode
        /// and setTabGravity change how the tabs are sized and placed.
        /// </summary>
        public int TabMode { get; set; } = ModeFixed;
        public int TabGravity { get; set; } = GravityFill;
        public int TabCount => tabs.Count;
        public int SelectedTabPosition => selectedTab != null ? selectedTab.Position : -1;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected) => AddTab(tab, tabs.Count, setSelected);
        public void AddTab(Tab tab, int position) => AddTab(tab, position, tabs.Count == 0);

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            if (tab.Parent != this)
                throw new Java.Lang.IllegalArgumentException("Tab belongs to a different TabLayout.");
            tabs.Insert(position, tab);
            strip.AddView(tab.View, position, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));
            UpdatePositions(position);
            if (setSelected)
                tab.Select();
        }

        public Tab GetTabAt(int index) => index < 0 || index >= tabs.Count ? null : tabs[index];

        public void RemoveTab(Tab tab)
        {
            if (tab.Parent != this)
                throw new Java.Lang.IllegalArgumentException("Tab does not belong to this TabLayout.");
            RemoveTabAt(tab.Position);
        }

        public void RemoveTabAt(int position)
        {
            int selectedPosition = SelectedTabPosition;
            var removed = tabs[position];
            tabs.RemoveAt(position);
            strip.RemoveView(removed.View);
            removed.Position = Tab.InvalidPosition;
            UpdatePositions(position);
            if (selectedPosition == position)
                SelectTab(tabs.Count == 0 ? null : tabs[Math.Max(0, position - 1)]);
        }

        public void RemoveAllTabs()
        {
            foreach (var tab in tabs)
                tab.Position = Tab.InvalidPosition;
            tabs.Clear();
            strip.RemoveAllViews();
            selectedTab = null;
        }

        void UpdatePositions(int from)
        {
            for (int i = from; i < tabs.Count; i++)
                tabs[i].Position = i;
        }

        [Obsolete("deprecated")]
        public void SetOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            if (selectedListener != null)
                RemoveOnTabSelectedListener(selectedListener);
            selectedListener = listener;
            if (listener != null)
                AddOnTabSelectedListener(listener);
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            if (!selectedListeners.Contains(listener))
                selectedListeners.Add(listener);
        }

        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => selectedListeners.Remove(listener);
        public void ClearOnTabSelectedListeners() => selectedListeners.Clear();

        // Android's selectTab: the current tab again is a reselection; another one unselects the current tab first.
        internal void SelectTab(Tab tab)
        {
            var current = selectedTab;
            if (current == tab)
            {
                if (current != null)
                    Dispatch(l => l.OnTabReselected(tab), () => TabReselected?.Invoke(this, new TabReselectedEventArgs(tab)));
                return;
            }
            if (current != null)
                Dispatch(l => l.OnTabUnselected(current), () => TabUnselected?.Invoke(this, new TabUnselectedEventArgs(current)));
            // Unlike Android's selectTab, nothing scrolls the strip to the newly selected tab.
            selectedTab = tab;
            foreach (var t in tabs)
                t.View.Selected = t == tab;
            if (tab != null)
                Dispatch(l => l.OnTabSelected(tab), () => TabSelected?.Invoke(this, new TabSelectedEventArgs(tab)));
        }

        void Dispatch(Action<IOnTabSelectedListener> call, Action raise)
        {
            var listeners = selectedListeners.ToArray();
            for (int i = listeners.Length - 1; i >= 0; i--)
                call(listeners[i]);
            raise();
        }

        public interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabReselected(Tab tab);
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
        }

        // The tab's view (Android's TabLayout.TabView): a tap selects the tab.
        internal sealed class TabView : LinearLayout
        {
            readonly Tab tab;
            readonly ImageView icon;
            readonly TextView text;
            View custom;

            public TabView(Context context, Tab tab) : base(context)
            {
                this.tab = tab;
                Orientation = Orientation.Vertical;
                Clickable = true;
                Focusable = true;
                icon = new ImageView(context) { Visibility = ViewStates.Gone };
                text = new TextView(context) { Visibility = ViewStates.Gone };
                AddView(icon);
                AddView(text);
            }

            public override bool PerformClick()
            {
                base.PerformClick();
                tab.Select();
                return true;
            }

            public void Update()
            {
                // A custom view is only added to the tab view; Android's TabView also puts the
                // tab's text and icon into the custom view's text1 and icon children when it has
                // them.
                if (custom != tab.CustomView)
                {
                    if (custom != null)
                        RemoveView(custom);
                    custom = tab.CustomView;
                    if (custom != null)
                    {
                        if (custom.Parent is ViewGroup parent)
                            parent.RemoveView(custom);
                        AddView(custom);
                    }
                }
                icon.SetImageDrawable(tab.Icon);
                icon.Visibility = custom == null && tab.Icon != null ? ViewStates.Visible : ViewStates.Gone;
                text.Text = tab.Text;
                text.Visibility = custom == null && !string.IsNullOrEmpty(tab.Text) ? ViewStates.Visible : ViewStates.Gone;
                ContentDescription = tab.ContentDescription;
            }
        }

        public sealed class Tab : Java.Lang.Object
        {
            public const int InvalidPosition = -1;

            internal Tab(TabLayout parent)
            {
                Parent = parent;
                View = new TabView(parent.Context, this);
            }

            internal TabLayout Parent { get; }
            internal TabView View { get; }
            public int Position { get; internal set; } = InvalidPosition;
            public Drawable Icon { get; private set; }
            public Java.Lang.ICharSequence TextFormatted { get; private set; }
            public string Text => TextFormatted?.ToString();
            public Java.Lang.ICharSequence ContentDescriptionFormatted { get; private set; }
            public string ContentDescription => ContentDescriptionFormatted?.ToString();
            public Java.Lang.Object Tag { get; private set; }
            public View CustomView { get; private set; }
            public bool IsSelected => Parent != null && Parent.SelectedTabPosition == Position;

            Tab Updated() { View.Update(); return this; }

            public Tab SetIcon(Drawable icon) { Icon = icon; return Updated(); }
            public Tab SetIcon(int resId) => SetIcon(Parent.Context.GetDrawable(resId));
            public Tab SetText(Java.Lang.ICharSequence text) { TextFormatted = text; return Updated(); }
            public Tab SetText(string text) { TextFormatted = text == null ? null : (Java.Lang.ICharSequence)new Java.Lang.String(text); return Updated(); }
            public Tab SetText(int resId) => SetText(Parent.Context.Resources.GetString(resId));
            public Tab SetContentDescription(string contentDesc) { ContentDescriptionFormatted = contentDesc == null ? null : (Java.Lang.ICharSequence)new Java.Lang.String(contentDesc); return Updated(); }
            public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
            public Tab SetCustomView(View view) { CustomView = view; return Updated(); }
            public Tab SetCustomView(int resId) => SetCustomView(LayoutInflater.From(Parent.Context).Inflate(resId, null));

            public void Select()
            {
                if (Parent == null)
                    throw new Java.Lang.IllegalArgumentException("Tab not attached to a TabLayout");
                Parent.SelectTab(this);
            }
        }

        // Keeps a TabLayout's selected tab in step with the pages of a ViewPager.
        public class TabLayoutOnPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            readonly WeakReference<TabLayout> tabLayoutRef;
            int previousScrollState;
            int scrollState;

            public TabLayoutOnPageChangeListener(TabLayout tabLayout) { tabLayoutRef = new WeakReference<TabLayout>(tabLayout); }

            public virtual void OnPageScrollStateChanged(int state)
            {
                // The scroll states are only recorded; Android's listener reads them to decide
                // whether a page change updates the indicator.
                previousScrollState = scrollState;
                scrollState = state;
            }

            /// <summary>
            /// Empty here; Android's listener moves the strip's scroll position and indicator along
            /// with the page offset while a page is dragged.
            /// </summary>
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }

            public virtual void OnPageSelected(int position)
            {
                if (tabLayoutRef.TryGetTarget(out var tabLayout) && tabLayout.SelectedTabPosition != position && position < tabLayout.TabCount)
                    tabLayout.GetTabAt(position).Select();
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }

    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Android.Support.V4.View.PlainLayout.LayoutChildren(this);

        public abstract class Behavior : Java.Lang.Object
        {
            protected Behavior() { }
            protected Behavior(Context context, IAttributeSet attrs) { }

            /// <summary>
            /// Nothing in this CoordinatorLayout calls these, while Android's passes a child's
            /// nested flings on to the behaviours of its children.
            /// </summary>
            public virtual bool OnNestedFling(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, float velocityX, float velocityY, bool consumed) => false;
            public virtual bool OnNestedPreFling(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, float velocityX, float velocityY) => false;
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            Behavior behavior;

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public int Gravity { get; set; }
            public int AnchorId { get; set; } = View.NoId;
            public int AnchorGravity { get; set; }

            public Behavior Behavior
            {
                get => behavior;
                set => behavior = value;
            }
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        // Android's getTotalScrollRange: the heights of the leading children that scroll (until one does not).
        public int TotalScrollRange
        {
            get
            {
                int range = 0;
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);
                    var flags = (child.LayoutParameters as LayoutParams)?.ScrollFlags ?? 0;
                    if ((flags & LayoutParams.ScrollFlagScroll) == 0)
                        break;
                    // Only the child's height is added; Android also adds its top and bottom
                    // margins, and for an exit-until-collapsed child subtracts its minimum height
                    // and stops.
                    range += child.Height;
                }
                return range;
            }
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public const int ScrollFlagScroll = 1;
            public const int ScrollFlagExitUntilCollapsed = 2;
            public const int ScrollFlagEnterAlways = 4;
            public const int ScrollFlagEnterAlwaysCollapsed = 8;
            public const int ScrollFlagSnap = 16;

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public int ScrollFlags { get; set; } = ScrollFlagScroll;
        }

        // The behaviour that moves the app bar by an offset; a fling collapses or expands it, as Android's does.
        public class Behavior : CoordinatorLayout.Behavior
        {
            public Behavior() { }
            public Behavior(Context context, IAttributeSet attrs) : base(context, attrs) { }

            public int TopAndBottomOffset { get; private set; }
            public int LeftAndRightOffset { get; private set; }

            public bool SetTopAndBottomOffset(int offset)
            {
                if (TopAndBottomOffset == offset)
                    return false;
                // The offset is only stored and the app bar does not move, unlike Android's
                // behaviour, which shifts its view by the offset.
                TopAndBottomOffset = offset;
                return true;
            }

            public bool SetLeftAndRightOffset(int offset)
            {
                if (LeftAndRightOffset == offset)
                    return false;
                LeftAndRightOffset = offset;
                return true;
            }

            public override bool OnNestedFling(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, float velocityX, float velocityY, bool consumed)
            {
                int range = ((AppBarLayout)child).TotalScrollRange;
                if (consumed)
                {
                    // A consumed fling settles the bar: collapsed when flung up, and downwards only as far as it scrolls.
                    int settled = -range;
                    bool move = velocityY < 0 ? TopAndBottomOffset < settled : TopAndBottomOffset > settled;
                    // The offset jumps straight to the target, where Android's behaviour animates
                    // to it.
                    return move && SetTopAndBottomOffset(settled);
                }
                // An unconsumed fling jumps to fully collapsed or expanded, while Android's runs a
                // fling from the velocity that can stop in between.
                return SetTopAndBottomOffset(velocityY > 0 ? -range : velocityY < 0 ? 0 : TopAndBottomOffset);
            }
        }
    }

    // Snackbar: Show writes the message to the log (the screen is printed as text by the running host).
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        Snackbar(View view, string text, int duration)
        {
            // View keeps the view given to Make; Android's Snackbar finds a parent layout from it,
            // and its View is the snackbar's own layout.
            View = view;
            Text = text;
            Duration = duration;
        }

        public View View { get; }
        public string Text { get; private set; }
        public int Duration { get; set; }
        public bool IsShown { get; private set; }

        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null)
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text, duration);
        }

        public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration) => Make(view, text?.ToString(), duration);
        public static Snackbar Make(View view, int resId, int duration) => Make(view, view?.Resources.GetString(resId), duration);

        public Snackbar SetText(string message) { Text = message; return this; }
        public Snackbar SetDuration(int duration) { Duration = duration; return this; }

        public void Show()
        {
            // IsShown stays true until Dismiss whatever the duration, while Android hides a
            // snackbar by itself once a short or long duration runs out.
            IsShown = true;
            Console.WriteLine("Snackbar: " + Text);
        }

        public void Dismiss() => IsShown = false;
    }
}
