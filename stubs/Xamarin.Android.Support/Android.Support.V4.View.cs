// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.View (ViewPager, PagerAdapter). ViewPager keeps
// its adapter and current item, tells its listeners when the item changes, and takes its pages from the adapter: the
// current one and its neighbours, on the UI thread's next turn after the adapter, its data or the current item changed
// (Android does it in its layout pass); the current page is the visible one.
namespace Android.Support.V4.View
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event EventHandler DataSetChanged;

        protected PagerAdapter() { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object objectValue);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((View)container, position);
        [Obsolete("deprecated")]
        public virtual Java.Lang.Object InstantiateItem(View container, int position)
            => throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue) => DestroyItem((View)container, position, objectValue);
        [Obsolete("deprecated")]
        public virtual void DestroyItem(View container, int position, Java.Lang.Object objectValue)
            => throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");

        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object objectValue) { }
        public virtual int GetItemPosition(Java.Lang.Object objectValue) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual float GetPageWidth(int position) => 1f;

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    // ViewPager: keeps its adapter and current item and tells its listeners when the item changes. As Android's, it
    // asks the adapter for the pages around the current one (populate: when measured, and posted after a change), lays
    // them side by side and scrolls to the current one; only the current page is Visible, the others Invisible.
    public class ViewPager : ViewGroup
    {
        /// <summary>
        /// No touch handling is defined here, so a swipe does not change pages, and nothing in this
        /// class reports the Dragging or Settling state; the library's pager turns pages on drags
        /// and flings.
        /// </summary>
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        sealed class ItemInfo
        {
            public Java.Lang.Object Object;
            public int Position;
        }

        readonly List<ItemInfo> items = new List<ItemInfo>();
        readonly List<IOnPageChangeListener> pageChangeListeners = new List<IOnPageChangeListener>();
        IOnPageChangeListener pageChangeListener;
        PagerAdapter adapter;
        int currentItem;
        int offscreenPageLimit = 1;
        bool populatePosted, populating;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                // The library populates at once when the limit changes; here the new limit takes
                // effect when the pager is next measured.
                offscreenPageLimit = Math.Max(1, value);
                RequestLayout();
            }
        }

        /// <summary>
        /// Setting it requests no layout here; the library's SetPageMargin lays the pages out again
        /// and keeps the scroll on the current page.
        /// </summary>
        public int PageMargin { get; set; }

        // Android's setAdapter: the old adapter's pages are destroyed and the current item goes back to 0 (without a
        // PageSelected).
        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.DataSetChanged -= OnAdapterDataSetChanged;
                    adapter.StartUpdate(this);
                    foreach (var ii in items)
                        adapter.DestroyItem(this, ii.Position, ii.Object);
                    adapter.FinishUpdate(this);
                    // The library also removes the pager's non-decor child views here; this one
                    // leaves removing page views to the adapter's DestroyItem.
                    items.Clear();
                    currentItem = 0;
                    ScrollTo(0, 0);
                }
                adapter = value;
                if (adapter != null)
                    adapter.DataSetChanged += OnAdapterDataSetChanged;
                RequestLayout();
                PostPopulate();
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        // Android's setCurrentItemInternal: nothing happens without pages; the item is clamped to the adapter's range
        // and the listeners hear of it only when it changes.
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
                return;
            if (item < 0)
                item = 0;
            else if (item >= adapter.Count)
                item = adapter.Count - 1;
            // smoothScroll is ignored and nothing scrolls here: the library scrolls to the page,
            // animated if asked, reporting OnPageScrolled as it goes, while this pager only
            // scrolls in its next layout.
            bool changed = currentItem != item;
            currentItem = item;
            if (changed)
                DispatchOnPageSelected(item);
            UpdatePageVisibility();
            RequestLayout();
            PostPopulate();
        }

        // Android's dataSetChanged: pages whose object is no longer in the adapter are destroyed, moved ones renumbered.
        void OnAdapterDataSetChanged(object sender, EventArgs e)
        {
            bool updating = false;
            foreach (var ii in items.ToArray())
            {
                int newPos = adapter.GetItemPosition(ii.Object);
                if (newPos == PagerAdapter.PositionUnchanged)
                    continue;
                if (!updating)
                {
                    adapter.StartUpdate(this);
                    updating = true;
                }
                if (newPos == PagerAdapter.PositionNone)
                {
                    items.Remove(ii);
                    adapter.DestroyItem(this, ii.Position, ii.Object);
                }
                else
                {
                    // CurrentItem keeps its number here; the library moves it along when the
                    // current page's object reports a new position.
                    ii.Position = newPos;
                }
            }
            if (updating)
                adapter.FinishUpdate(this);
            if (adapter.Count > 0 && currentItem >= adapter.Count)
                SetCurrentItem(adapter.Count - 1, false);
            RequestLayout();
            PostPopulate();
        }

        void PostPopulate()
        {
            if (populatePosted)
                return;
            populatePosted = true;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                if (populatePosted)
                    Populate();
            });
        }

        void UpdatePageVisibility()
        {
            if (adapter == null)
                return;
            foreach (var child in RawChildren.ToArray())
                UpdatePageVisibility(child);
        }

        void UpdatePageVisibility(View child)
        {
            int position = PositionOfChild(child);
            if (position >= 0)
                child.Visibility = position == currentItem ? ViewStates.Visible : ViewStates.Invisible;
        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (adapter != null)
                UpdatePageVisibility(child);
        }

        // Android's populate: the pages within OffscreenPageLimit of the current one exist, the others are destroyed.
        void Populate()
        {
            populatePosted = false;
            if (adapter == null || populating)
                return;
            populating = true;
            try
            {
                PopulateItems();
            }
            finally
            {
                populating = false;
            }
            UpdatePageVisibility();
        }

        void PopulateItems()
        {
            // The library throws IllegalStateException when Count changed without
            // NotifyDataSetChanged; no such check is made here.
            int count = adapter.Count;
            adapter.StartUpdate(this);
            int start = Math.Max(0, currentItem - offscreenPageLimit);
            int end = Math.Min(count - 1, currentItem + offscreenPageLimit);
            foreach (var ii in items.ToArray())
            {
                if (ii.Position < start || ii.Position > end)
                {
                    items.Remove(ii);
                    adapter.DestroyItem(this, ii.Position, ii.Object);
                }
            }
            for (int pos = start; pos <= end; pos++)
            {
                if (items.Exists(ii => ii.Position == pos))
                    continue;
                items.Add(new ItemInfo { Object = adapter.InstantiateItem(this, pos), Position = pos });
            }
            items.Sort((a, b) => a.Position.CompareTo(b.Position));
            var current = items.Find(ii => ii.Position == currentItem);
            adapter.SetPrimaryItem(this, currentItem, current?.Object);
            adapter.FinishUpdate(this);
        }

        int PositionOfChild(View child)
        {
            foreach (var ii in items)
                if (adapter.IsViewFromObject(child, ii.Object))
                    return ii.Position;
            return -1;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
            Populate();
            int childWidth = Math.Max(0, MeasuredWidth - PaddingLeft - PaddingRight);
            int childHeight = Math.Max(0, MeasuredHeight - PaddingTop - PaddingBottom);
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility != ViewStates.Gone)
                    child.Measure(MeasureSpec.MakeMeasureSpec(childWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(childHeight, MeasureSpecMode.Exactly));
            }
        }

        // The pages sit side by side, one pager width (and PageMargin) apart; the pager is scrolled to the current one.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int pageWidth = (r - l) - PaddingLeft - PaddingRight;
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                int position = PositionOfChild(child);
                // Children that are not adapter pages are skipped; the library places decor views,
                // such as a tab strip, by their gravity.
                if (child.Visibility == ViewStates.Gone || position < 0)
                    continue;
                // GetPageWidth is not consulted: every page is measured and placed at the full
                // pager width, whereas the library scales each page by that fraction.
                int left = PaddingLeft + position * (pageWidth + PageMargin);
                child.Layout(left, PaddingTop, left + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
            }
            int scroll = currentItem * (pageWidth + PageMargin);
            if (ScrollX != scroll)
                ScrollTo(scroll, 0);
        }

        [Obsolete("deprecated")]
        public void SetOnPageChangeListener(IOnPageChangeListener listener) => pageChangeListener = listener;
        public void AddOnPageChangeListener(IOnPageChangeListener listener) => pageChangeListeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => pageChangeListeners.Remove(listener);
        public void ClearOnPageChangeListeners() => pageChangeListeners.Clear();

        void DispatchOnPageSelected(int position)
        {
            pageChangeListener?.OnPageSelected(position);
            foreach (var listener in pageChangeListeners.ToArray())
                listener?.OnPageSelected(position);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(position));
        }

        internal void DispatchOnPageScrolled(int position, float offset, int offsetPixels)
        {
            pageChangeListener?.OnPageScrolled(position, offset, offsetPixels);
            foreach (var listener in pageChangeListeners.ToArray())
                listener?.OnPageScrolled(position, offset, offsetPixels);
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(position, offset, offsetPixels));
        }

        internal void DispatchOnScrollStateChanged(int state)
        {
            pageChangeListener?.OnPageScrollStateChanged(state);
            foreach (var listener in pageChangeListeners.ToArray())
                listener?.OnPageScrollStateChanged(state);
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(state));
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener
        {
            public virtual void OnPageScrollStateChanged(int state) { }
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }
    }

    // The plain layout of the other support view groups here: children are measured against the parent's specs and
    // placed at the top-left padding corner with their measured size (as a FrameLayout without gravity would).
    internal static class PlainLayout
    {
        public static void LayoutChildren(ViewGroup parent)
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child.Visibility != ViewStates.Gone)
                    child.Layout(parent.PaddingLeft, parent.PaddingTop, parent.PaddingLeft + child.MeasuredWidth, parent.PaddingTop + child.MeasuredHeight);
            }
        }
    }
}
